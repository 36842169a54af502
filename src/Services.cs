using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using ILVSLib;

namespace HostServices
{
	/// <summary>
	/// Entry point to data stores: creates host services on demand, runs loads and saves in
	/// transactions, and manages object locks.
	/// </summary>
	public class Services
	{
        /// <summary>
        /// Prefixes combined with a DataItem name to find a service method, e.g. "Load_" +
        /// "diProject" gives "Load_diProject".
        /// </summary>
        public static string LoadTag = "Load_";
        public static string SaveTag = "Save_";
        public static string ScriptTag = "Script_";

        /// <summary>
        /// Defaults used to fill Lib and AppMngmnt specs that a caller leaves null.
        /// </summary>
        public static ExnDataStores GlobalExnDataStores = new ExnDataStores();
        private string m_ObjectIdLabel = "ObjectId";
        /// <summary>
        /// Joins item id and code in table and object ids, e.g. "diDrawings__&lt;code&gt;"; also
        /// split on this in SaveData, so a code containing it changes parsing only after the first
        /// occurrence.
        /// </summary>
        private string m_ItemIdAndCodeSeparator = "__";

        // description of data stores to use when creating new service instances 
        public ExnDataStores ExnDataStores { get; set; }

        // services to access project data
        private ProjectsService m_ProjectsHostServices = null;
        /// <summary>
        /// Created on first use; ClearHostServices forces recreation with the current
        /// ExnDataStores.
        /// </summary>
        public ProjectsService ProjectsHostServices
        {
            get {
                if (m_ProjectsHostServices == null)
                {
                    // The spec string is built from the Proj store's AppMode, so each database
                    // type maps to its own host classes.
                    m_ProjectsHostServices = (ProjectsService)CommonInfo.exnServices.GetService(ServiceSpec(ExnDataStores.Proj), "ProjectsServiceClass", ExnDataStores.Proj);
                    // Back reference so the service can reach the other services through this
                    // instance.
                    m_ProjectsHostServices.Services = this;
                }
                return (m_ProjectsHostServices);
            }
        }

        // services to access system's library data
        private LibraryService m_LibHostServices = null;
        public LibraryService LibHostServices
        {
            get {
                if (m_LibHostServices == null)
                {
                    m_LibHostServices = (LibraryService)CommonInfo.exnServices.GetService(ServiceSpec(ExnDataStores.Lib), "LibraryServiceClass", ExnDataStores.Lib);
                    m_LibHostServices.Services = this;
                }
                return (m_LibHostServices);
            }
        }

        // services to manage data objects
        private ApplicationManagementService m_AppMngmntHostServices = null;
        public ApplicationManagementService AppMngmntHostServices
        {
            get {
                if (m_AppMngmntHostServices == null)
                {
                    m_AppMngmntHostServices = (ApplicationManagementService)CommonInfo.exnServices.GetService(ServiceSpec(ExnDataStores.AppMngmnt), "ApplicationManagementServiceClass", ExnDataStores.AppMngmnt);
                    m_AppMngmntHostServices.Services = this;
                }
                return (m_AppMngmntHostServices);
            }
        }

        /// <summary>
        /// Static flag shared by every Services instance.
        /// </summary>
        public static bool NoLocks = false;

        // create services instance with no access to data stores
        public Services()
        {
        }

        // create services instance, specifying sources from which to seek data
        public Services(ExnDataStores dsSpecs)
        {
            // Missing specs fall back to the global defaults, then to the Proj store; Lib is
            // completed first so AppMngmnt can inherit from it.
            if (dsSpecs.Proj != null)
            {
                // complete data store specs with default global settings
                if (dsSpecs.Lib == null)
                    dsSpecs.Lib = (GlobalExnDataStores.Lib == null ? dsSpecs.Proj : GlobalExnDataStores.Lib);
                if (dsSpecs.AppMngmnt == null)
                    dsSpecs.AppMngmnt = (GlobalExnDataStores.AppMngmnt == null ? dsSpecs.Proj : GlobalExnDataStores.AppMngmnt);
            }
            // Covers the case where only Lib was given, so AppMngmnt still gets a store.
            if (dsSpecs.Lib != null)
            {
                // complete data store specs with default global settings
                if (dsSpecs.AppMngmnt == null)
                    dsSpecs.AppMngmnt = (GlobalExnDataStores.AppMngmnt == null ? dsSpecs.Lib : GlobalExnDataStores.AppMngmnt);
            }
            this.ExnDataStores = dsSpecs;
        }

        // get services spec for creation of hosts' services instances, specific for each host application
        private string ServiceSpec(DatastoreSpec dsSpec)
        {
            // Three placeholders receive the projects, library and management class names for the
            // selected mode.
            string serviceSpec = "ProjectsServiceClass={0};LibraryServiceClass={1};ApplicationManagementServiceClass={2}";
            if (dsSpec.AppMode == ApplicationMode.exnSQLServer)
                serviceSpec = string.Format(serviceSpec, "exnServerHost.exnServerProjectsHostServices", "exnServerHost.exnServerLibHostServices", "exnServerHost.exnServerApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.exnSQLServerCompact)
                serviceSpec = string.Format(serviceSpec, "exnHost.exnProjectsHostServices", "exnHost.exnLibHostServices", "exnHost.exnApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.cxnSQLServer)
                serviceSpec = string.Format(serviceSpec, "cxnHost.cxnProjectsHostServices", "cxnHost.cxnLibHostServices", "cxnHost.cxnApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.exnMdb)
                serviceSpec = string.Format(serviceSpec, "exnMdbHost.exnMdbProjectsHostServices", "exnMdbHost.exnMdbLibHostServices", "exnServerHost.exnServerApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.ampMdb)
                serviceSpec = string.Format(serviceSpec, "ampHost.ampProjectsHostServices", "ampHost.ampLibHostServices", "ampHost.ampApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.exnSQLServerAce)
                serviceSpec = string.Format(serviceSpec, "aceHost.aceProjectsHostServices", "aceHost.aceLibHostServices", "aceHost.aceApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.exnSQLServerAmp)
                serviceSpec = string.Format(serviceSpec, "ampSSHost.ampSSProjectsHostServices", "ampSSHost.ampSSLibHostServices", "ampSSHost.ampSSApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.exnSQLServerSASSAmp)
                serviceSpec = string.Format(serviceSpec, "ampSASSHost.ampSASSProjectsHostServices", "ampSASSHost.ampSASSLibHostServices", "ampSASSHost.ampSASSApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.bzprcFirebird)
                serviceSpec = string.Format(serviceSpec, "bzprcHost.bzprcProjectsHostServices", "bzprcHost.bzprcLibHostServices", "bzprcHost.bzprcApplicationManagementHostServices");
            else if (dsSpec.AppMode == ApplicationMode.prjvSQLServer)
                serviceSpec = string.Format(serviceSpec, "prjvHost.prjvProjectsHostServices", "prjvHost.prjvLibHostServices", "prjvHost.prjvApplicationManagementHostServices");
            else
                ilLIB.ThrowExceptionSNH("application mode not defined");
            // For an unknown mode the throw helper is expected to raise; otherwise the unformatted
            // template would be returned.
            return (serviceSpec);
        }

        // clear references to specific services objects
        public void ClearHostServices()
        {
            if (m_ProjectsHostServices != null)
                m_ProjectsHostServices = null;
            if (m_AppMngmntHostServices != null)
                m_AppMngmntHostServices = null;
            if (m_LibHostServices != null)
                m_LibHostServices = null;
        }

        // get transaction key from id
        private int GetTransKey(DataItem Id)
        {
            // DataItem values are grouped by range: below 100 library, below 1000 projects, else
            // application management (see the DataItem enum).
            if ((int)Id < 100)
                return (1);
            else if ((int)Id < 1000)
                return (2);
            else
                return (3);
        }

        // get existing transaction, or create new one if allowed
        public object GetTransactionOnDB(DataItem Id, Dictionary<int, object> activeTransactions, bool addIfNotFound)
        {
            // Transactions are kept per data store key, so several tables of one store share one
            // transaction.
            object txn = null;

            int key = GetTransKey(Id);
            if (activeTransactions.ContainsKey(key))
                return (activeTransactions[key]);
            else if (!addIfNotFound)
                return (null);

            switch (key)
            {
                case 1: // library data store
                    // Keys 1 and 2 open a transaction on their store; key 3 stores null and so
                    // runs without one.
                    txn = LibHostServices.Datastore.StartTransaction();
                    break;
                case 2: // projects data store
                    txn = ProjectsHostServices.Datastore.StartTransaction();
                    break;
                case 3: // application management data store
                    txn = null;
                    break;
            }
            // Null is stored too, so later calls for key 3 return null without trying again.
            activeTransactions.Add(key, txn);
            return (txn);
        }

        // commit or rollback active transactions
        private void TerminateTransactions(Dictionary<int, object> activeTransactions, bool commitTransactions)
        {
            // Null entries are skipped, so the management store key never gets committed or rolled
            // back here. Each ended transaction is set to null, so a rollback after a failed commit
            // skips those already committed.
            foreach (var item in activeTransactions.ToList())
            {
                if (item.Value == null)
                    continue;

                switch (item.Key)
                {
                    case 1: // library data store
                        if (commitTransactions)
                            LibHostServices.Datastore.CommitTransaction(item.Value);
                        else
                            LibHostServices.Datastore.RollbackTransaction(item.Value);
                        break;
                    case 2: // projects data store
                        if (commitTransactions)
                            ProjectsHostServices.Datastore.CommitTransaction(item.Value);
                        else
                            ProjectsHostServices.Datastore.RollbackTransaction(item.Value);
                        break;
                    case 3: // application management data store
                        if (commitTransactions)
                            AppMngmntHostServices.Datastore.CommitTransaction(item.Value);
                        else
                            AppMngmntHostServices.Datastore.RollbackTransaction(item.Value);
                        break;
                }
                activeTransactions[item.Key] = null;
            }
        }

        // get method in the service to call from the data item type and required action
        private object GetMethod(string action, DataItem Id)
        {
            // The method tag is action plus enum name, e.g. "Save_diWBS"; the numeric range picks
            // the service that owns it.
            object objMethod = null;
            int type = (int)Id;
            string methodTag = action + Id.ToString();
            if (type < 100)
                objMethod = LibHostServices.GetMethod(methodTag);
            else if (type < 1000)
                objMethod = ProjectsHostServices.GetMethod(methodTag);
            else
                objMethod = AppMngmntHostServices.GetMethod(methodTag);
            return (objMethod);
        }

        // get data set table name including item id and code if applicable
        private string GetObjectId(DataItem Id, string code)
        {
            // With no code the id is the enum name alone, e.g. "diProject".
            string objectId = Id.ToString();
            if (!string.IsNullOrEmpty(code))
                objectId += m_ItemIdAndCodeSeparator + code;
            return (objectId); 
        }

        // load data set for the specified data tables list
        public DataSet LoadData(Guid operationId, DataSet ds, DataItem[] Id, string[] code, object[] methodsParams, ObjectUseMode useMode = ObjectUseMode.None, DataItem[] Ids2Lock = null)
        {
            // A null dataset is replaced by a new one, so callers can pass null and use the
            // returned set.
            if (ds == null)
                ds = new DataSet();

            // start transaction for lock objects, if required
            object txn = null;

            // Each loaded table is tagged with its object id; SaveData later uses that tag to find
            // the save method.
            try
            {
                // lock objects if required
                bool noLocks = (useMode == ObjectUseMode.LeaveAsIs || useMode == ObjectUseMode.None);
                txn = noLocks ? null : AppMngmntHostServices.StartObjectsTransaction(true);
                string objectsToLock = "";

                // load data
                for (int i = 0; i < Id.Length; i++)
                {
                    GetData OnLoad = GetMethod(LoadTag, Id[i]) as GetData;
                    if (OnLoad == null)
                        ilLIB.ThrowExceptionSNH(string.Format("{0} method not found - 1", Id[i].ToString()));
                    // Missing or short parameter and code arrays give null params and an empty
                    // code for the remaining tables.
                    object methodParams = (methodsParams == null || (methodsParams.Length <= i) ? null : methodsParams[i]);
                    DataTable dtDbData = OnLoad(operationId, methodParams, null);
                    string dsTableName = GetObjectId(Id[i], ((code == null || (code.Length <= i) ? "" : code[i])));
                    // Adding the tag to a table that already carries it would throw, so each load
                    // must return a fresh table.
                    dtDbData.ExtendedProperties.Add(m_ObjectIdLabel, dsTableName);
                    ds.Tables.Add(dtDbData);

                    // add to list of blocked objects, if not to be ignored
                    if ((Ids2Lock == null || ((Ids2Lock.Length == Id.Length) && (Ids2Lock[i] != DataItem.None))))
                        objectsToLock += (objectsToLock == "" ? dsTableName : ";" + dsTableName);
                }

                // block objects, as specified
                if (!noLocks)
                    AppMngmntHostServices.SetObjectsMode(objectsToLock, useMode, txn);

                // terminate tranactions, if any
                if (txn != null)
                    AppMngmntHostServices.CommitObjectsTransaction(txn);
            }
            catch
            {
                // With an objects transaction open, the partly filled dataset is disposed and the
                // locks are rolled back; without one the exception is rethrown as is.
                if (txn != null)
                {
                    // unload (nothing can be inferred about integrity of data !!)
                    ds.Dispose();
                    ds = null;

                    AppMngmntHostServices.RollbackObjectsTransaction(txn);
                }
                throw;
            }

            return (ds);
        }

        // create temporary set to store data copied from source
        private DataSet GetDataSetToUpdate(DataSet sourceDs)
        {
            // Source row errors are cleared before copying so that the errors seen after a failed
            // save come only from that save.
            foreach (DataTable dbEntityData in sourceDs.Tables)
            {
                // cleanup source dataset errors
                foreach (DataRow row in dbEntityData.Rows)
                    if (row.HasErrors)
                        row.ClearErrors();
            }
            return (sourceDs.Copy());
        }

        // transfer errors on temp dataset to real source
        private void GetErrors(DataSet sourceDs, DataSet tempDs)
        {
            try
            {
                // Errors are copied back by table and row index; this relies on the copy keeping
                // the same order as the source.
                for (int i = 0; i < tempDs.Tables.Count; i++)
                {
                    if (tempDs.Tables[i].HasErrors)
                    {
                        for (int j = 0; j < tempDs.Tables[i].Rows.Count; j++)
                        {
                            if (tempDs.Tables[i].Rows[j].HasErrors)
                                sourceDs.Tables[i].Rows[j].RowError = tempDs.Tables[i].Rows[j].RowError;
                        }
                    }
                }
            }
            catch { }
        }

        // tell whether datasource supports save by script
        private bool DatasourceAllowsScriptSave(DataSet sourceDs)
        {
            // if the dataset uses a source with support for scripting -- allow save using script
            try
            {
                // Any failure while querying support counts as no script support.
                return (ProjectsHostServices.AllowScriptSave);
            }
            catch
            {
                return (false);
            }
        }

        // handle data operations and objects states, on transaction completion
        private void HandleTransactions(bool isCommit)
        {
            // The finally block always clears state, so the next save starts a fresh set of
            // transactions even if commit or rollback throws.
            try
            {
                // Object locks are ended before data transactions are committed or rolled back.
                if (isCommit)
                {
                    // transaction complete - release objects
                    AppMngmntHostServices.CommitObjectsTransaction(m_ObjectsTxn);

                    // commit data operations
                    TerminateTransactions(m_ActiveTransactions, true);
                }
                else
                {
                    // error - keep objects in use
                    AppMngmntHostServices.RollbackObjectsTransaction(m_ObjectsTxn);

                    // rollback all data operations
                    TerminateTransactions(m_ActiveTransactions, false);
                }
            }
            catch when (isCommit)
            {
                // a failed commit rolls back the data transactions not yet committed, before they
                // are cleared
                TerminateTransactions(m_ActiveTransactions, false);
                throw;
            }
            finally
            {
                // cleanup for next transaction
                m_ActiveTransactions.Clear();
                m_ObjectsTxn = null;
            }
        }

        // counter for SaveData recursive calls
        private int m_SaveDataCntr = 0;

        // save data set, more than once if required, to be able to use tables with foreign keys
        public void SaveData(Guid operationId, DataSet sourceDs, object[] methodsParams = null, BeforeSave onBeforeSave = null, AfterSave onAfterSave = null, bool keepTables = false, bool scriptSave = false)
        {
            // execute update if there is any data to be saved
            if (!sourceDs.HasChanges())
                return;

            // allow save via script, if requested and available
            if (scriptSave && DatasourceAllowsScriptSave(sourceDs))
            {
                // The script path saves everything in its own single transaction and ignores
                // methodsParams and keepTables.
                SaveData(sourceDs, onBeforeSave, onAfterSave);
                return;
            }

            // save changes on real data stores
            bool commitTransactions = (m_SaveDataCntr == 0 && !m_KeepTransactions);

            // copy data in case of error and the need to revert to original data on controls
            DataSet tempDs = (keepTables ? GetDataSetToUpdate(sourceDs) : sourceDs); 

            try
            {
                // increment no of SaveData methods
                m_SaveDataCntr++;

                // start transaction for lock objects, if required
                if (m_ObjectsTxn == null)
                    m_ObjectsTxn = AppMngmntHostServices.StartObjectsTransaction(true);

                // call pre-execution task
                if (onBeforeSave != null)
                    onBeforeSave(m_ActiveTransactions, null, 1);

                // save data
                int tableIdx = -1;
                // Tables are saved in dataset order, so parent tables must come before tables
                // holding foreign keys to them.
                foreach (DataTable dbEntityData in tempDs.Tables)
                {
                    tableIdx++;
                    // Tables without the object id tag were not created by LoadData and are
                    // skipped.
                    if (dbEntityData.ExtendedProperties[m_ObjectIdLabel] == null)
                        continue; // table data was not loaded from db
                    string objectId = dbEntityData.ExtendedProperties[m_ObjectIdLabel].ToString();
                    int separatorIdx = objectId.IndexOf(m_ItemIdAndCodeSeparator);
                    // Only the part before the separator is the DataItem name; the code after it
                    // is ignored here.
                    DataItem Id = (DataItem)Enum.Parse(typeof(DataItem), (separatorIdx < 0 ? objectId : objectId.Substring(0, separatorIdx)));
                    SaveData OnSave = GetMethod(SaveTag, Id) as SaveData;
                    // Tables with no save method are skipped silently, unlike LoadData, which
                    // throws.
                    if (OnSave == null)
                    {
                        continue;
                    }
                    // methodsParams is indexed by table position, skipped tables included.
                    object methodParams = (methodsParams == null || (methodsParams.Length <= tableIdx) ? null : methodsParams[tableIdx]);
                    // The transaction is picked or created per data store, so tables of the same
                    // store share one.
                    OnSave(operationId, dbEntityData, methodParams, GetTransactionOnDB(Id, m_ActiveTransactions, true));
                }

                // accept changes on the dataset still being edited
                sourceDs.AcceptChanges();

                // call post-execution task
                if (onAfterSave != null)
                    onAfterSave(m_ActiveTransactions, null);

                // terminate tranactions, if any
                if (commitTransactions)
                    HandleTransactions(true);
            }
            catch
            {
                // terminate tranactions, if any
                if (commitTransactions)
                    HandleTransactions(false);

                // transfer errors to requested table objects
                if (keepTables)
                    GetErrors(sourceDs, tempDs);

                throw;
            }
            finally
            {
                // Decremented in finally so an exception does not leave the depth counter raised.
                m_SaveDataCntr--;
            }
        }

        // keep transactions open while SaveData delegate is running
        private bool m_KeepTransactions = false;

        // delegate approach for saving data
        public delegate void OnSaveData(object info);

        // container objects for delegate approach
        private object m_ObjectsTxn = null;
        /// <summary>
        /// Shared by all SaveData calls on this instance until HandleTransactions clears it.
        /// </summary>
        private Dictionary<int, object> m_ActiveTransactions = new Dictionary<int, object>();

        // save stacked delegate operations
        public void SaveData(OnSaveData onSaveData, object info)
        {
            // Every save made inside the delegate joins one set of transactions, which are
            // committed together or all rolled back.
            m_KeepTransactions = true;
            try
            {
                onSaveData(info); // ignore updated info
                HandleTransactions(true);
            }
            catch
            {
                HandleTransactions(false);
                throw;
            }
            finally
            {
                m_KeepTransactions = false;
            }
        }

        // save data set changes a single transaction
        private void SaveData(DataSet sourceDs, BeforeSave onBeforeSave = null, AfterSave onAfterSave = null)
        {
            // execute update if there is any data to be saved
            if (!sourceDs.HasChanges())
                return;

            // start transaction
            object txn = null;
            List<object> cmdList = new List<object>();
            ILVSLib.Datastores.Datastore dbInfo = ProjectsHostServices.Datastore;
            ((List<object>)(dbInfo.CommandParams)).Clear();

            // generate update commands list
            int insertCmdId = 0;
            object oDbCmd = null;
            // Rows are batched into one command until its text reaches this length, then a new
            // command starts.
            int MAX_COMMAND_LENGTH = 60000; // command timeouts occur an sizes beyond 60000 - which is within max specs of SqlServer
            foreach (DataTable dbEntityData in sourceDs.Tables)
            {
                // Maps a dataset table name, a DataItem name, to the database table that holds that
                // item, e.g. "diMsrmnts2d" gives alcPMMeasurements.
                DBTable dbTbl = ProjectsService.DBProjectInfo.DBTables.Cast<DBTable>().FirstOrDefault(t => t.DtItem.ToString() == dbEntityData.TableName);
                if (dbTbl == null)
                    ilLIB.ThrowExceptionSNH("Project table not found - " + dbEntityData.TableName);
                // The table name itself must be a DataItem name; table names with a code suffix
                // would fail to parse.
                PrepareCommand OnPrepare = GetMethod(ScriptTag, (DataItem)Enum.Parse(typeof(DataItem), dbEntityData.TableName)) as PrepareCommand;
                if (OnPrepare == null)
                    ilLIB.ThrowExceptionSNH("PrepareCommand method not found : " + ((DataItem)Enum.Parse(typeof(DataItem), dbEntityData.TableName)).ToString());

                foreach (DataRow dbEntityDtRow in dbEntityData.Rows)
                {
                    // skip unchanged or detached items
                    if (dbEntityDtRow.RowState == DataRowState.Unchanged || dbEntityDtRow.RowState == DataRowState.Detached)
                        continue;

                    // execute prepare command
                    insertCmdId++;
                    // The prepare method extends the current command text or starts one when it is
                    // null; the returned command is kept for the next row.
                    oDbCmd = OnPrepare(dbTbl, dbEntityDtRow, insertCmdId, oDbCmd);

                    // add command to run on next batch of commands
                    if ((oDbCmd as DbCommand).CommandText.Length < MAX_COMMAND_LENGTH)
                        continue;

                    // current command already over the limit
                    dbInfo.AddCommand(cmdList, ref oDbCmd);
                }
            }

            // add remaining commands, if any
            dbInfo.AddCommand(cmdList, ref oDbCmd);

            // Commands are built before the transaction starts, so a failure while building needs
            // no rollback.
            try
            {
                // start transaction
                txn = dbInfo.StartTransaction();

                // call pre-execution task
                if (onBeforeSave != null)
                    onBeforeSave(null, txn, 1);

                // save data
                foreach (object cmd in cmdList)
                    dbInfo.ExecCommand(cmd, txn);

                // accept changes on the dataset still being edited
                sourceDs.AcceptChanges();

                // call post-execution task
                if (onAfterSave != null)
                    onAfterSave(null, txn);

                // terminate tranactions, if any
                dbInfo.CommitTransaction(txn);
            }
            catch
            {
                dbInfo.RollbackTransaction(txn);
                throw;
            }
        }

        // get comma separated list of object ids
        public string GetObjectIds(DataItem[] Id, string[] code)
        {
            string objectIds = "";
            for (int i = 0; i < Id.Length; i++)
            {
                string objectId = GetObjectId(Id[i], ((code == null || (code.Length <= i) ? "" : code[i])));
                objectIds += (objectIds == "" ? objectId : ";" + objectId);
            }
            return (objectIds);
        }

        // get current object status
        public ObjectUseMode GetObjectMode(DataItem Id, string code)
        {
            return (AppMngmntHostServices.GetObjectMode(GetObjectId(Id, code)));
        }

        // get objects current usage
        public DataTable GetObjectUsage(DataItem Id, string code)
        {
            // Single quotes in the id are doubled so the LIKE filter string stays valid.
            return (AppMngmntHostServices.GetObjectUsage(string.Format("ObjId Like '{0}'", GetObjectId(Id, code).Replace("'", "''"))));
        }

        // tell whether data object can be locked for edition
        public bool CanLockData(DataItem Id, string code, ref string userEditingData)
        {
            // Stays empty unless another user's lock is found and that user has exactly one name
            // row.
            userEditingData = "";

            // return true if object already locked in current application
            if (GetObjectMode(Id, code) == ObjectUseMode.Locked)
                return (true);

            // get object users
            DataTable dtObjUsage = GetObjectUsage(Id, code);
            if (dtObjUsage.Rows.Count == 0)
                return (true); // not in use

            // check for data in use
            foreach (DataRow row in dtObjUsage.Rows)
                if (new Guid(row["UserId"].ToString()) != new Guid(ilLIB.AppFlags.UserGID))
                    if (Convert.ToInt32(row["UseMode"]) == (int)ObjectUseMode.Locked)
                    {
                        // get specific user name
                        DataTable dtUser = AppMngmntHostServices.LoadUsers("User",
                            string.Format("Select * From alcAMUsers Where UserGID = {0}", 
                              AppMngmntHostServices.GuidToStr(new Guid(row["UserId"].ToString()))));
                        if (dtUser.Rows.Count == 1)
                            userEditingData = dtUser.Rows[0]["Name"].ToString();
                        break;
                    }
            // Reached when rows exist: false even if none of them is another user's lock.
            return (false);
        }

        // UserGID without enclosing {}
        private string UserGIDStr
        {
            get { return (AppMngmntHostServices.GuidToStr(new Guid(ilLIB.AppFlags.UserGID))); }
        }


        // build document code
        public string DocCode(Guid projGID, Guid drawingGID, Guid sheetGID)
        {
            // Builds "proj__drawing__sheet"; Guid.Empty parts stand for the project or drawing
            // level, matching the LIKE patterns in the lock methods.
            return (string.Format("{0}__{1}__{2}", projGID.ToString(), drawingGID.ToString(), sheetGID.ToString()));
        }

        // get object lock and load
        public void LockSheet(Guid projGID, Guid drawingGID, Guid sheetGID, bool keepInUseIfCannotLock)
        {
            // The drawing-level code whose in-use entry is cleared in finally after the sheet is
            // marked.
            string projCode = DocCode(projGID, drawingGID, Guid.Empty);
            try
            {
                // create object from project data - load data for this object
                ObjectUseMode useMode = ObjectUseMode.Locked;
                // If the drawing cannot be locked the sheet is marked Loaded instead of Locked, so
                // it is still registered as in use.
                if (!LockDrawing(projGID, drawingGID, false, false))
                    useMode = ObjectUseMode.Loaded; // block drawing from being loaded if cannot lock it
                // block sheet from being loaded by others
                AppMngmntHostServices.SetObjectsMode(GetObjectIds(new DataItem[] { DataItem.diDrawings }, new string[] { DocCode(projGID, drawingGID, sheetGID) }), useMode, null);
            }
            finally
            {
                // release current user lock on object
                AppMngmntHostServices.ClearObjectsInUse(new DataItem[] { DataItem.diDrawings }, new string[] { projCode });
            }
        }

        // release object lock
        public void UnLockSheet(Guid projGID, Guid drawingGID, Guid sheetGID)
        {
            AppMngmntHostServices.ClearObjectsInUse(new DataItem[] { DataItem.diDrawings }, new string[] { DocCode(projGID, drawingGID, sheetGID) });
        }

        // get object lock
        public bool LockDrawing(Guid projGID, Guid drawingGID, bool keepInUseIfCannotLock, bool allSheetsShouldBeClosed)
        {
            // Locking goes from project to drawing: the project-level entry is taken first and
            // always released in finally.
            bool canUse = false;
            try
            {
                canUse = LockDrawings(projGID, false);

                // block object from being loaded by others
                string docCode = DocCode(projGID, drawingGID, Guid.Empty);
                if (canUse)
                {
                    // The lock is registered before checking others, so the check sees this user's
                    // own entry as Locked.
                    AppMngmntHostServices.SetObjectsMode(GetObjectIds(new DataItem[] { DataItem.diDrawings }, new string[] { docCode }), ObjectUseMode.Locked, null);

                    // check if current user can edit data
                    string userNameEditing = "";
                    canUse = CanLockData(DataItem.diDrawings, docCode, ref userNameEditing);
                }
                if (canUse && allSheetsShouldBeClosed)
                {
                    // check if any of this drawing's sheets is being edited in current project
                    DataTable dtUsage = AppMngmntHostServices.GetObjectUsage(string.Format("(ObjId Like '{0}') and (UserId <> {1})", 
                        GetObjectId(DataItem.diDrawings, string.Format("{0}__{1}__%", projGID, drawingGID)), UserGIDStr));
                    canUse = (dtUsage.Rows.Count == 0);
                }
                if (!canUse)
                {
                    // keepgin object locked leaves it unavailable to be edited - forcing user to close the application, 
                    // thus releasing all objects - which may not be what's required - so mark it as temporarilly locked
                    if (keepInUseIfCannotLock)
                        AppMngmntHostServices.SetObjectsMode(GetObjectIds(new DataItem[] { DataItem.diDrawings }, new string[] { docCode }), ObjectUseMode.Loaded, null);
                    else
                        AppMngmntHostServices.ClearObjectsInUse(new DataItem[] { DataItem.diDrawings }, new string[] { docCode });
                }
            }
            finally
            {
                // release lock which which was not blocked by failing to lock object
                AppMngmntHostServices.ClearObjectsInUse(new DataItem[] { DataItem.diDrawings }, new string[] { DocCode(projGID, Guid.Empty, Guid.Empty) });
            }
            return (canUse);
        }

        // get object lock
        public bool LockDrawings(Guid projGID, bool allSheetsShouldBeClosed)
        {
            // block data to be edited from being loaded by others
            string docCode = DocCode(projGID, Guid.Empty, Guid.Empty);
            // Marked Locked first; released below if another user holds it.
            AppMngmntHostServices.SetObjectsMode(GetObjectIds(new DataItem[] { DataItem.diDrawings }, new string[] { docCode }), ObjectUseMode.Locked, null);

            // check if current user can edit data
            string userNameEditing = "";
            bool canUse = CanLockData(DataItem.diDrawings, docCode, ref userNameEditing);
            if (canUse && allSheetsShouldBeClosed)
            {
                // check if any of this project's sheets is being edited in current project
                DataTable dtUsage = AppMngmntHostServices.GetObjectUsage(string.Format("(ObjId Like '{0}') and (UserId <> {1}) and (UseMode = {2})",
                    GetObjectId(DataItem.diDrawings, string.Format("{0}__%", projGID)),
                    UserGIDStr,
                    (int)ObjectUseMode.Locked)); // ignore objects loaded as support for older ones
                canUse = (dtUsage.Rows.Count == 0);
            }

            // release lock if current user cannot edit data
            if (!canUse)
                AppMngmntHostServices.ClearObjectsInUse(new DataItem[] { DataItem.diDrawings }, new string[] { docCode });

            // return result
            return (canUse);
        }
    }

}
