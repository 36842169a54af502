// Stand-in for the schema types of the maker's ILVSLib library: the column and key descriptions
// that HostServices hands to Datastore.
using System.Collections.Generic;

namespace ILVSLib.DataStores
{
    public enum DBTableColumnType
    {
        ctInt,
        Int,
        tpGUID,
        sdbInt,
        sdbByte,
        sdbDbl,
        sdbStr,
        sdbMemo,
        sdbGID,
        sdbTimestamp,
        sdbImage
    }

    public class DBTableColumn
    {
        public string TableName { get; set; }
        public string Name { get; set; }
        public DBTableColumnType Tp { get; set; }
        /// <summary>Length of a text column; MaxSize makes it unlimited.</summary>
        public int Size { get; set; }
        public bool MaxSize { get; set; }
        public bool NotNull { get; set; }
    }

    public class DBTableKey
    {
        public string TableName { get; set; }
        public string KeyName { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsUnique { get; set; }
        public List<string> Clmns { get; set; }
    }
}
