/*
 * Describes the database schema: a lazily built set of main library tables, table descriptors with
 * their key fields, parent-to-child relations between tables, and DBInfo, which groups tables and
 * relations and walks relation branches recursively. DBInfo.DBTables holds objects but is read by
 * casting each entry to DBTable.
 */
using System;
using System.Collections.Generic;

namespace HostServices
{
    public static class DBTablesSet
    {
        /// <summary>
        /// Built on the first read of MainLibTables and reused afterwards.
        /// </summary>
        private static HashSet<DBTbl> m_MainLibTables = null;
        public static HashSet<DBTbl> MainLibTables
        {
            get
            {
                if (m_MainLibTables == null)
                {
                    m_MainLibTables = new HashSet<DBTbl>
                    {
                        DBTbl.alcLIBMeasurements,
                        DBTbl.alcLIBMeasurementsParams,
                        DBTbl.alcLIBRebarSizes,
                        DBTbl.alcLIBShapes,
                        DBTbl.alcLIBUnitAliases,
                        DBTbl.alcLIBDocSpecs
                    };
                }
                return m_MainLibTables;
            }
        }
    }

    public class DBInfo
    {
        public Dictionary<DBTbl, List<DBTablesRelation>> TableRelationships { get; set; }
        public List<object> DBTables { get; set; }

       /// <summary>
       /// Returns null, not an empty list, for a table with no relations entry.
       /// </summary>
       private List<DBTablesRelation> GetRelations(DBTbl tbl)
        {
            List<DBTablesRelation> rels;
            if (TableRelationships.TryGetValue(tbl, out rels))
                return rels;
            return null;
        }

       public DBTable GetTable(DBTbl tbl)
        {
            // Each entry is cast to DBTable during iteration, so a non-DBTable object in DBTables
            // raises InvalidCastException; the method returns the first match or null.
            foreach (DBTable dtbl in DBTables)
                if (dtbl.Tbl == tbl)
                    return dtbl;
            return null;
        }

       public DBTable GetTable(string tbl)
       {
           foreach (DBTable dtbl in DBTables)
               if (String.Compare(dtbl.TblName, tbl) == 0)
                   return dtbl;
           return null;
       }

        /// <summary>
        /// Lists children before their parent (post-order): relations A→B and B→C give [C, B, A]. A
        /// table reached by two paths is added twice.
        /// </summary>
        private List<DBTbl> GetTablesBranch(DBTbl tbl, List<DBTbl> tables)
        { // caller creates the tables List
            if (tables == null)
                tables = new List<DBTbl>();

            List<DBTablesRelation> rels = GetRelations(tbl);
            if (rels != null)
            {
                foreach (DBTablesRelation rel in rels)
                    GetTablesBranch(rel.SecondaryTbl, tables);
            }

            tables.Add(tbl);

            return tables;
        }

        /// <summary>
        /// Collects relations depth-first, with deeper ones first: A→B and B→C give [B→C, A→B]. The
        /// table passed in has no relation of its own in the list.
        /// </summary>
        public List<DBTablesRelation> GetBranchRelations(DBTbl tbl, List<DBTablesRelation> rels)
        { // caller creates the rels List
            if (rels == null)
                rels = new List<DBTablesRelation>();

            List<DBTablesRelation> sons = GetRelations(tbl);
            if (sons != null)
            {
                foreach (DBTablesRelation rel in sons)
                {
                    GetBranchRelations(rel.SecondaryTbl, rels);
                    rels.Add(rel);
                }
            }

            return rels;
        }
    }

    public class DBProjectTable : DBTable
    {
        public string ProjIdField { get; set; } // ProjGID for the Resource tables, ProjId for all Design and Subcontract tables
        public string MsrmntIdField { get; set; }
    }    

    public class DBTable
    {
        public DBTbl Tbl { get; set; }
        public DataItem DtItem { get; set; } // To use in calls to LoadData, need to know the DataItem
        public string IdField { get; set; }
        public string KeyFields { get; set; } // Fields need in Updates, Inserts, Deletes
        /// <summary>
        /// Taken from the enum member's name, so GetTable(string) has to be given that exact name.
        /// </summary>
        public string TblName { get { return Tbl.ToString(); } }

        public static string TableName(DataItem tbl) { return tbl.ToString(); }
    }

    public class DBTablesRelation
    {
        public DBTbl PrimaryTbl { get; set; }
        public DBTbl SecondaryTbl { get; set; }
        public string[,] Fields { get; set; } // Fields[,0] primary, Fields[,1] secondary where it's equal to primary
    }

}
