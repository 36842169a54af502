/*
 * Keeps track of which objects each user has loaded or locked in the alcObjectsInUse table, and
 * holds a global lock row in alcObjectsStatus, on top of a nested transaction counter that gives
 * callers one shared database transaction. The lock and status methods go through
 * ControlAccessDatastore and return at once when Services.NoLocks is set or MultiuserOperation is
 * false. User login, settings and the real transaction work are empty virtual hooks that
 * subclasses fill in. The table list in DBUsersInfo is static, so it is built once and shared by
 * every instance. Schema updates are registered as a method array that checks each column before
 * adding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Threading;


using ILStandardLIB;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.DataStores;


namespace HostServices
{
    public class ApplicationManagementService : Service
    {
        /// <summary>
        /// Name string for the users database; it is only declared here.
        /// </summary>
        public static string UsersDB = "UsersDB";

        /// <summary>
        /// Reports 0 as the current version to the base Service.
        /// </summary>
        protected override int CurVersionId { get { return 0; } }

        /// <summary>
        /// Static and filled lazily by BuildDBTablesInfo, so every instance in the process shares
        /// the same table list.
        /// </summary>
        public static DBInfo DBUsersInfo = null;
        
        /// <summary>
        /// Starts true; when set false, every lock, status and usage method below returns its
        /// single-user answer without touching the database.
        /// </summary>
        private bool m_MultiuserOperation = true;
        /// <summary>
        /// Depth of StartObjectsTransaction calls not yet matched by a commit or rollback; 0 means
        /// no transaction is open.
        /// </summary>
        private int m_ActiveNestedTransactions = 0;
        /// <summary>
        /// Transaction object returned by the outermost StartObjectsTrans; nested starts hand out
        /// this same object.
        /// </summary>
        private object m_ActiveTransaction = null;

        public ApplicationManagementService(DatastoreSpec dsSpec)
            : base(dsSpec)
        {
            // Runs on every construction, but the static guard inside means only the first
            // instance builds the table list.
            BuildDBTablesInfo();
        }

        protected override void BuildDBTablesInfo()
        {
            // Only the first call builds the list, so later instances reuse it and
            // AppendDBProjectInfo runs just once.
            if (DBUsersInfo != null) return;

            DBUsersInfo = new DBInfo();
            DBUsersInfo.DBTables = new List<object>();

            // KeyFields holds a comma-separated list, so tables such as alcObjectsInUse
            // (ObjId,UserId) have composite keys.
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcAMUsers, DtItem = DataItem.diAMUsers, KeyFields = "UserGID" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcGroups, DtItem = DataItem.diGroups, KeyFields = "Id" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcObjectsInUse, DtItem = DataItem.diObjectsInUse, KeyFields = "ObjId,UserId" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcObjectsStatus, DtItem = DataItem.diObjectsStatus, KeyFields = "ObjId" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcSettingCodes, DtItem = DataItem.diSettingCodes, KeyFields = "Id" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcUL, DtItem = DataItem.diUL, KeyFields = "ULGID" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcUserGroups, DtItem = DataItem.diUserGroups, KeyFields = "UserId,GroupId" });
            DBUsersInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcUserSettings, DtItem = DataItem.diUserSettings, KeyFields = "UserId,SettingId" });

            // Left empty here, so relation lookups in DBInfo find nothing for these tables.
            DBUsersInfo.TableRelationships = new Dictionary<DBTbl, List<DBTablesRelation>>();

            AppendDBProjectInfo();
        }

        #region Properties

        protected bool MultiuserOperation
        {
            get { return m_MultiuserOperation; }
            set { m_MultiuserOperation = value; }
        }

        private int ActiveNestedTransactions
        {
            get { return m_ActiveNestedTransactions; }
            set { m_ActiveNestedTransactions = value; }
        }

        private object ActiveTransaction
        {
            get { return m_ActiveTransaction; }
            set { m_ActiveTransaction = value; }
        }

        #endregion

        #region Virtual functions

        /// <summary>
        /// Every lock and status query uses this property, so an override sends all of them to a
        /// different datastore; the default is the service's own Datastore.
        /// </summary>
        protected virtual Datastore ControlAccessDatastore
        {
            get { return Datastore; }
        }

        // This function should only be called by automation
        public virtual DataTable LoadUsers(string tblName, string sqlStatement)
        {
            // The SQL text goes to the datastore unchanged.
            return Datastore.CreateAndLoadDatatable(tblName, sqlStatement);
        }     

        /// <summary>
        /// Empty hooks; AutoUserLogIn calls UserLogin after it has resolved the user's GID.
        /// </summary>
        public virtual void UserLogin(string userGID, bool checkUsersAllowed) { }
        public virtual void UserLogout() { }
        public virtual void UserIsAlive() { }

        public virtual void RegisterAdmin() { }
        public virtual void UpdateUser(string updateStatement) { }

        #endregion

        #region Public functions for instantiating the HostServices.Services class

        /// <summary>
        /// Turns on work-package display flags by exact application name: Constraxion also gets
        /// ShowWPId, and any other name keeps the defaults from SetDefaults.
        /// </summary>
        private void SetFlagsPerProduct()
        {
            if (ilStandardLIB.ApplicationName == "ExtrAXION")
            {
                ilLIB.AppFlags.ShowWPCode = true;
                ilLIB.AppFlags.ShowWPCodeOnMainForm = true;
            }
            else if (ilStandardLIB.ApplicationName == "Constraxion")
            {
                ilLIB.AppFlags.ShowWPCode = true;
                ilLIB.AppFlags.ShowWPCodeOnMainForm = true;
                ilLIB.AppFlags.ShowWPId = true;
            }
            else if (ilStandardLIB.ApplicationName == "mumExtraxion" || ilStandardLIB.ApplicationName == "mumExtraxionTrial" || ilStandardLIB.ApplicationName == "QTOBooster" || ilStandardLIB.ApplicationName == "QTOBoosterTrial")
            {
                ilLIB.AppFlags.ShowWPCode = true;
                ilLIB.AppFlags.ShowWPCodeOnMainForm = true;
            }          
        }

        /// <summary>
        /// Resets the application flags to their product defaults but keeps Development, CommonDB,
        /// UserGID and DBNames, which are saved first and restored afterwards.
        /// </summary>
        public virtual void Initialize()
        {
            bool dev = ilLIB.AppFlags.Development;
            bool comDB = ilLIB.AppFlags.CommonDB;
            string usrGID = ilLIB.AppFlags.UserGID;
            string dbn = ilLIB.AppFlags.DBNames;

            // SetDefaults must run before SetFlagsPerProduct, or the product flags would be
            // overwritten.
            ilLIB.AppFlags.SetDefaults();
            SetFlagsPerProduct();

            ilLIB.AppFlags.Development = dev;
            ilLIB.AppFlags.CommonDB = comDB;
            ilLIB.AppFlags.UserGID = usrGID;
            ilLIB.AppFlags.DBNames = dbn;
        }

        #endregion

        #region Protected and Private functions

        /// <summary>
        /// Only the outermost call opens a real transaction; nested calls raise the counter and get
        /// the same object. Example: start, start (counter 2), commit (counter 1, nothing
        /// committed), commit (real commit, counter 0).
        /// </summary>
        public object StartObjectsTransaction(bool setGlobalLock = true)
        {
            if (ActiveNestedTransactions > 0)
                ActiveNestedTransactions++;
            else
            {
                // The counter is set only after StartObjectsTrans returns, so if it throws, the
                // counter stays at 0.
                ActiveTransaction = StartObjectsTrans(setGlobalLock);

                ActiveNestedTransactions = 1;
            }

            return ActiveTransaction;
        }

        /// <summary>
        /// Returns true only for the outermost level (counter 1), which does the real commit or
        /// rollback; inner levels just lower the counter and return false.
        /// </summary>
        private bool ProceedWithTransactionOperation(string msg)
        {
            if (ActiveNestedTransactions > 1)
            {
                ActiveNestedTransactions--;
                return false;
            }

            // A commit or rollback with no open transaction (counter 0 or below) is passed to
            // ilLIB.ThrowExceptionSNH.
            if (ActiveNestedTransactions == 0)
                ilLIB.ThrowExceptionSNH(string.Format("Illegal transaction counter in {0} - 1", msg));

            if (ActiveNestedTransactions < 0)
                ilLIB.ThrowExceptionSNH(string.Format("Illegal transaction counter in {0} - 2", msg));

            return true;
        }

        /// <summary>
        /// A null txn is ignored and the counter is left alone; the caller's own counter decrement
        /// happens only after CommitObjectsTrans succeeds.
        /// </summary>
        public void CommitObjectsTransaction(object txn)
        {
            if (txn == null)
                return;

            if (ProceedWithTransactionOperation("commit"))
            {
                CommitObjectsTrans(txn, true);

                ActiveNestedTransactions--;
            }
        }

        /// <summary>
        /// Mirrors CommitObjectsTransaction; an inner rollback only lowers the counter, so the
        /// outermost call decides what happens to the whole transaction.
        /// </summary>
        public void RollbackObjectsTransaction(object txn)
        {
            if (txn == null)
                return;

            if (ProceedWithTransactionOperation("rollback"))
            {
                RollbackObjectsTrans(txn, true);

                ActiveNestedTransactions--;
            }
        }

        // inheritors should provide their overrides
        protected virtual object StartObjectsTrans(bool setGlobalLock)
        {
            // The base returns null, and callers that get a null transaction skip commit and
            // rollback.
            return null;
        }

        protected virtual void CommitObjectsTrans(object txn, bool removeGlobalLock)
        {
        }

        protected virtual void RollbackObjectsTrans(object txn, bool removeGlobalLock)
        {
        }        

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Set object, global locks and find object status

        /// <summary>
        /// Takes a ';'-separated list of object ids and, in one script, deletes this user's rows
        /// for them, inserts them again as Loaded and, for Locked mode, may promote them to Locked.
        /// Returns true on every path that does not throw.
        /// </summary>
        public bool SetObjectsMode(string objIds, ObjectUseMode mode, object runningTxn)
        {
            if (mode == ObjectUseMode.None)
                ilLIB.ThrowExceptionSNH("SetObjectsMode with None");

            if (Services.NoLocks)
                return true;

            DeleteInactiveUsers(); // the function checks internally if it's multiuser case

            if (!MultiuserOperation)
                return true;

            // proceed as if multiuser, even for single user case emulation (i.e. when DatabasesInUse = false)

            string objFilter = objIds;
            // Grows into an OR chain, e.g. ids "A;B" give " (ObjId = 'A')  OR  (ObjId = 'B') ".
            string filter = "";

            string scriptObjs = "";
            string filterObjs;
            string scriptReadOnly = "";
            // StrUpToToken is called with a ref argument, so each pass takes one id off objFilter;
            // the loop ends once objFilter is "".
            while (objFilter != "")
            {
                string objId = ilStandardLIB.StrUpToToken(ref objFilter, ";");
                string curObj = string.Format(" (ObjId = '{0}') ", SqlText(objId));
                if (filter == "")
                    filter = curObj;
                else
                    filter += " OR " + curObj;

                // Scripts are joined with "GO" separators so ExecMultipleScripts can run them one
                // after another.
                scriptObjs += (scriptObjs == "" ? "" : " GO\r ") + string.Format(" Insert into alcObjectsInUse (ObjId,UserId,UseMode) Values ('{0}',{1},{2}) ",
                    SqlText(objId), GuidToStr(new Guid(ilLIB.AppFlags.UserGID)), (int)ObjectUseMode.Loaded);
            }

            // The delete comes before the insert so re-registering an object does not clash with
            // this user's existing row on the ObjId,UserId key.
            filterObjs = string.Format(" Delete From alcObjectsInUse Where (UserId = {0})  ", GuidToStr(new Guid(ilLIB.AppFlags.UserGID)));
            if (filter != "")
                filterObjs += string.Format(" and ({0}) ", filter);

            // the filter can be longer than this string, but will serve as the proof that at leat it's more than ""
            if (filter != "")
            {
                // Opens its own transaction only when the caller did not pass one, and then
                // commits or rolls back only that one.
                bool ownTxn = (runningTxn == null);
                object txn = runningTxn;
                try
                {
                    if (ownTxn)
                        txn = StartObjectsTransaction(true);

                    if (mode == ObjectUseMode.Locked) // just check the status - filter based
                    {
                        DataTable dtStatus = ControlAccessDatastore.CreateAndLoadDatatable("temp", string.Format("SELECT * FROM alcObjectsInUse WHERE ({0}) AND (UseMode = {1})", filter, (int)ObjectUseMode.Locked));
                        // If nobody holds a Locked row for these objects, this user's freshly
                        // inserted rows are updated to Locked. The update runs last so it finds
                        // the rows just inserted.
                        if (dtStatus.Rows.Count == 0)
                            scriptReadOnly = string.Format("Update alcObjectsInUse Set UseMode = {1} Where (UserId = {2}) and ({0})",
                                filter, (int)ObjectUseMode.Locked, GuidToStr(new Guid(ilLIB.AppFlags.UserGID)));
                        else if (new Guid(ilLIB.AppFlags.UserGID).Equals(new Guid(dtStatus.Rows[0]["UserId"].ToString())))
                        {
                            // The first Locked row found belongs to this user, so the delete and
                            // insert are dropped and the existing lock is left as it is. If
                            // another user holds it, the objects are only re-registered as Loaded.
                            scriptObjs = "";
                            filterObjs = "";
                        }
                    }

                    ControlAccessDatastore.ExecMultipleScripts(filterObjs + " GO\r" + scriptObjs + " GO\r" + scriptReadOnly, txn);

                    if (ownTxn)
                        CommitObjectsTransaction(txn);
                }
                catch
                {
                    // The rollback runs before the rethrow so the nested counter is not left open.
                    if (ownTxn && txn != null)
                        RollbackObjectsTransaction(txn);
                    throw;
                }
            }
            return true;
        }


        // this function may not be used in rare applications like exnDataMigratoin that lock all objects at once, and thus do not require other check
        public ObjectUseMode GetObjectMode(string objId)
        {
            // With locking off, every object counts as Locked, so callers may do anything with it.
            if (Services.NoLocks)
                return ObjectUseMode.Locked; // means we can do anything with the object.

            if (!MultiuserOperation)
                return ObjectUseMode.Locked; // means we can do anything with the object.
            // perform the proper check

            string sql = string.Format("Select UseMode From alcObjectsInUse Where ObjId = '{0}' and UserId = {1}", SqlText(objId), GuidToStr(new Guid(ilLIB.AppFlags.UserGID)));
            // Returns None when this user has no row for the object; otherwise the stored UseMode
            // is converted to ObjectUseMode.
            DataTable dt = ControlAccessDatastore.CreateAndLoadDatatable("temp", sql);
            if (dt.Rows.Count == 0)
                return ObjectUseMode.None;
            return (ObjectUseMode)Convert.ToInt32(dt.Rows[0][0]);
        }

        public void ClearObjectStatus(string filter)
        {
            if (Services.NoLocks)
                return;

            if (!MultiuserOperation)
                return;

            // filter is in the form "A123-%" that means we ask for all statuses starting with A123-
            ControlAccessDatastore.ExecScript(string.Format("Delete From alcObjectsStatus Where ObjId like '{0}'", SqlText(filter)), (object)null);
        }

        /// <summary>
        /// Takes the global lock by inserting the 'GL' row into alcObjectsStatus. The lock counts
        /// as taken when the insert reports 1; otherwise it retries, so a caller can wait about
        /// five seconds before getting false.
        /// </summary>
        public bool SetGlobalLock(object txn)
        {
            if (Services.NoLocks)
                return true;

            if (!MultiuserOperation)
                return true;

            const int maxtries = 10;      // Maximum 10  tries with  500msec sleep b/w each try
            int tries = maxtries;
            bool rv = false;
            while (tries > 0)
            {
                if (rv = ControlAccessDatastore.ExecScript(string.Format("Insert Into alcObjectsStatus (ObjId,Version) Values ('GL','{0}')", Guid.Empty.ToString()), (DataRow)null, "", txn) == 1)
                    break;
                tries--;
                Thread.Sleep(500);
            }
            return rv;
        }

        public void RemoveGlobalLock(object txn)
        {
            if (Services.NoLocks)
                return;

            if (!MultiuserOperation)
                return;

            // Deleting the 'GL' row lets the next SetGlobalLock insert succeed.
            ControlAccessDatastore.ExecScript("Delete From alcObjectsStatus Where ObjId = 'GL'", (DataRow)null, "", txn);
        }

        // inheritors should provide their overrides
        public virtual void DeleteInactiveUsers() { }

        /// <summary>
        /// Returns an empty table named ObjectUsage when locking is off, so callers always get a
        /// table. Otherwise filter is used as the WHERE clause exactly as given.
        /// </summary>
        public DataTable GetObjectUsage(string filter)
        {
            if (Services.NoLocks)
                return new DataTable("ObjectUsage");

            if (!MultiuserOperation)
                return new DataTable("ObjectUsage");

            string sql = string.Format("Select * From alcObjectsInUse Where {0}", filter);
            return ControlAccessDatastore.CreateAndLoadDatatable("ObjectUsage", sql);
        }

        /// <summary>
        /// Leaves the table untouched when either array is null. Services.GetObjectIds turns the
        /// pairs into a single filter string.
        /// </summary>
        public void ClearObjectsInUse(DataItem[] Id, string[] code)
        {
            if (!MultiuserOperation)
                return;

            if (Id == null || code == null)
                return;

            string filter = Services.GetObjectIds(Id, code);
            ClearObjectsInUse(filter);
        }

        private void ClearObjectsInUse(string filter)
        {
            // An empty filter deletes every row of this user; otherwise it deletes only rows whose
            // ObjId contains the filter text anywhere.
            ControlAccessDatastore.ExecScript(string.Format("Delete From alcObjectsInUse Where (UserId = {0}) {1} ",
                GuidToStr(new Guid(ilLIB.AppFlags.UserGID)), (string.IsNullOrEmpty(filter) ? "" : string.Format(" and (ObjId like '%{0}%') ", SqlText(filter)))), (object)null);
        }

        /// <summary>
        /// Deletes this user's rows whose ObjId contains the project GUID's string form.
        /// </summary>
        public void ClearProjectObjectsInUse(Guid projId)
        {
            if (Services.NoLocks)
                return;

            if (!MultiuserOperation)
                return;

            ClearObjectsInUse(projId.ToString());
        }

        #endregion

        #region Save, read and delete settings

        public virtual void SaveSetting(string settingCode, object value) { }
        public virtual object ReadSetting(string settingCode) { return null; }
        public virtual void DeleteSetting(string subkey) { }

        #endregion

        #region Misc helper functions

        /// <summary>
        /// Returns the smallest positive integer not yet used as a UserId, e.g. existing ids "1",
        /// "2" and "4" give "3". The ids are loaded once and then searched in memory.
        /// </summary>
        protected string BuildUserCode()
        {
            // Create a user code that is not in use (this is the userid - the users's creation date)
            DataTable dtUserIds = Datastore.CreateAndLoadDatatable("UserIds", "Select UserId From alcAMUsers");
            int nextUserCode = 1;
            while (true)
            {
                DataRow[] rows = dtUserIds.Select(string.Format("UserId = '{0}'", nextUserCode));
                if (rows.Length == 0)
                    break;
                nextUserCode++;
            }

            return nextUserCode.ToString();
        }

        protected virtual void AutoUserLogIn(string userCode)
        {
            // NOTE: This isn't the best placed code here since it relates to the specific application. However,
            // this information is situated in the ApplicationManagementService, so this once virtual function... whatever.

            object txn = null;
            try
            {
                // The lookup and any insert share one transaction, so a failure rolls both back
                // before the exception goes on.
                txn = StartObjectsTransaction(true);
                DataTable dt = Datastore.CreateAndLoadDatatable("User", string.Format("Select * From alcAMUsers Where UserId = '{0}'", SqlText(userCode)));
                if (dt.Rows.Count == 0)
                {
                    // UserGID is set before the insert because the insert reads it back for the
                    // new row's UserGID value.
                    ilLIB.AppFlags.UserGID = Guid.NewGuid().ToString();
                    Datastore.ExecScript(string.Format("Insert Into alcAMUsers (UserGID,UserId,Name,Password) Values ({0},'{1}','{1}','{1}')",
                        GuidToStr(new Guid(ilLIB.AppFlags.UserGID)), SqlText(userCode)), (DataRow)null, "", txn);
                }
                else
                    ilLIB.AppFlags.UserGID = dt.Rows[0]["UserGID"].ToString();

                // The commit comes before UserLogin, so login runs after the transaction has
                // closed.
                CommitObjectsTransaction(txn);
            }
            catch
            {
                if (txn != null)
                    RollbackObjectsTransaction(txn);
                throw;
            }

            UserLogin(ilLIB.AppFlags.UserGID, false);
        }

        #endregion

        #region Updates - one per version
        /// <summary>
        /// Checks for the column first, so running the update again does nothing; it goes through
        /// ControlAccessDatastore.
        /// </summary>
        protected virtual void dbUpdateV2_00_01()
        {
            if (ControlAccessDatastore.ColumnExists(DBTbl.alcUL.ToString(), "ULModules"))
                return;

            ControlAccessDatastore.AddColumns(new DBTableColumn[] {
                        new DBTableColumn { TableName = DBTbl.alcUL.ToString(), Tp = DBTableColumnType.tpGUID, Name = "ULModules", Size = 50},
                        });
        }

        /// <summary>
        /// Works like the previous update but uses Datastore and adds Modules to alcAMUsers.
        /// </summary>
        protected virtual void dbUpdateV2_01_02()
        {
            if (Datastore.ColumnExists(DBTbl.alcAMUsers.ToString(), "Modules"))
                return;

            Datastore.AddColumns(new DBTableColumn[] {
                        new DBTableColumn { TableName = DBTbl.alcAMUsers.ToString(), Tp = DBTableColumnType.tpGUID, Name = "Modules", Size = 50},
                        });
        }

        #endregion

        // Implement in the exact F.I.L.O. order in which the database updates will be called
        protected override void SetDBUpdateInfoV2()
        {
            // With no Datastore, no update methods are registered.
            if (Datastore == null)
                return;

            exnDBUpdateMethodsV2 = new exnDBUpdate[] {
                dbUpdateV2_00_01,
                dbUpdateV2_01_02
            };
        }
        #endregion
    }
}
