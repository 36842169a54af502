using HostServices;
using ILVSLib.Datastores;
using static exnHost.exnSchema;

namespace exnHost
{
    /// <summary>
    /// Users and object locks of the file mode, kept in the database file that the projects and
    /// the library share, so the objects transaction stays the base one (none).
    /// </summary>
    public class exnApplicationManagementHostServices : ApplicationManagementService
    {
        public exnApplicationManagementHostServices(DatastoreSpec dsSpec) : base(dsSpec)
        {
        }

        public override Datastore Datastore
        {
            get { return m_Datastore ?? (m_Datastore = Open(dsSpec)); }
        }

        /// <summary>
        /// Creates the tables of a new database as they stand before update 1.
        /// </summary>
        protected override void CheckDB()
        {
            if (Datastore.TableExists(DBTbl.alcObjectsInUse.ToString()))
                return;
            Create(Datastore, DBTbl.alcAMUsers.ToString(), "UserGID", Gid("UserGID"), Str("UserId", 20), Str("Name", 50), Str("Password", 50));
            Create(Datastore, DBTbl.alcObjectsInUse.ToString(), "ObjId,UserId", Str("ObjId", 255), Gid("UserId"), Int("UseMode"));
            Create(Datastore, DBTbl.alcObjectsStatus.ToString(), "ObjId", Str("ObjId", 255), Str("Version", 50));
            Create(Datastore, DBTbl.alcUL.ToString(), "ULGID", Gid("ULGID"));
        }
    }
}
