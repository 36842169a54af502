using System.Linq;
using HostServices;
using ILVSLib.Datastores;
using ILVSLib.DataStores;

namespace exnHost
{
    /// <summary>
    /// Opens the database file of a file-mode service and describes its tables.
    /// </summary>
    internal static class exnSchema
    {
        /// <summary>
        /// The store of the spec's file; none while the spec names no file.
        /// </summary>
        public static Datastore Open(DatastoreSpec dsSpec)
        {
            return string.IsNullOrEmpty(dsSpec?.Filename) ? null : new Datastore(dsSpec.Filename);
        }

        /// <summary>
        /// Creates a table with its primary key.
        /// </summary>
        public static void Create(Datastore dstr, string table, string keyFields, params DBTableColumn[] columns)
        {
            dstr.CreateTable(table, columns);
            dstr.CreateIndex(new DBTableKey { TableName = table, KeyName = table + "_I00", IsPrimary = true, Clmns = keyFields.Split(',').ToList() });
        }

        public static DBTableColumn Gid(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbGID, Name = name }; }
        public static DBTableColumn Str(string name, int size) { return new DBTableColumn { Tp = DBTableColumnType.sdbStr, Name = name, Size = size }; }
        public static DBTableColumn Memo(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbMemo, Name = name }; }
        public static DBTableColumn Int(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbInt, Name = name }; }
        public static DBTableColumn Byte(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbByte, Name = name }; }
        public static DBTableColumn Dbl(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbDbl, Name = name }; }
        public static DBTableColumn Date(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbTimestamp, Name = name }; }
        public static DBTableColumn Image(string name) { return new DBTableColumn { Tp = DBTableColumnType.sdbImage, Name = name }; }
    }
}
