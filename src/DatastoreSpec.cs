/*
 * Extends DatastoreSpecBase with an ApplicationMode. The mode decides single-user status, whether
 * MoveDB may run, and whether two specs count as the same database.
 */
using ILStandardLIB;
using ILVSLib.Datastores;

namespace HostServices
{
    public class DatastoreSpec : DatastoreSpecBase
    {
        #region Properties

        public ApplicationMode AppMode { get; set; } // FILE or SQLServer or SQLServerCompact

        public bool IsSingleUser 
        { 
            // The default mode and the two Mdb modes count as single-user; all other modes do not.
            get { return (AppMode == default(ApplicationMode) || AppMode == ApplicationMode.ampMdb || AppMode == ApplicationMode.exnMdb); } 
        }

        #endregion

        #region Instantiation

        /// <summary>
        /// Starts every string field as "", port as 0 and authentication as Windows.
        /// </summary>
        public DatastoreSpec()
        {
            ServerName = "";
            DBName = "";
            Port = 0;
            SQLServerAuthentication = SQLServerAuthenticationMode.Windows;
            ServerUserId = "";
            ServerPassword = "";
            ProjectsDBPassword = "";
            Filename = "";
            ServiceSpecificFlags = "";
        }

        public override DatastoreSpecBase Duplicate(DatastoreSpecBase newDsSpec = null)
        {
            // A null argument, or one that is not a DatastoreSpec, is replaced with a new
            // DatastoreSpec. AppMode is copied here and the base fields in base.Duplicate.
            DatastoreSpec ds = newDsSpec as DatastoreSpec;
            if (ds == null)
                ds = new DatastoreSpec();
            ds.AppMode = AppMode;

            return base.Duplicate(ds);
        }

        public override bool MoveDB(bool dbToTemp)
        {
            // Only the default mode passes on to the base move; every other mode returns false.
            if (AppMode != default(ApplicationMode)) // for SQL Server this function doesn't work
                return false;

            return base.MoveDB(dbToTemp);
        }

        /// <summary>
        /// True only when both specs use the same SQL Server or SQL Server Compact mode; for SQL
        /// Server, ServerName and DBName must also match, ignoring case. Any other mode gives
        /// false.
        /// </summary>
        public bool IsSame(DatastoreSpec dsSpec) // used by Data Migration
        {
            bool same = false;
            if (AppMode == ApplicationMode.exnSQLServer || AppMode == ApplicationMode.exnSQLServerCompact)
            {
                same = (AppMode == dsSpec.AppMode);
                if (same && AppMode == ApplicationMode.exnSQLServer)
                    same = string.Compare(ServerName, dsSpec.ServerName, true) == 0 && string.Compare(DBName, dsSpec.DBName, true) == 0;
            }
            return same;
        }

        #endregion
    }
}
