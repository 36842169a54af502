/*
 * Base class for database-backed services. The constructor asks the subclass for its update steps
 * and then brings the database up to the current version. Progress is stored per service in the
 * alcDBStatusEx table, under a numeric ServiceId looked up from the upper-cased runtime class
 * name. Datastore returns m_Datastore, which this class never assigns. A subclass must therefore
 * supply it by the time CheckDBV2 runs inside the constructor. Named objects registered in
 * m_Methods are handed out through GetMethod.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.DataStores;
using ILStandardLIB;

namespace HostServices
{
    public class Service
    {
        static Dictionary<string, int> m_dbServices;
        /// <summary>
        /// Built on first use and never rebuilt. The ids fall into three ranges by name suffix:
        /// 1–12 for ProjectsHostServices, 101–111 for LibHostServices and 1001–1012 for
        /// ApplicationManagementHostServices.
        /// </summary>
        static Dictionary<string, int> dbServices
        {
            get
            {
                if (m_dbServices == null) BuildDbServices();
                return m_dbServices;
            }
        }

        /// <summary>
        /// Keys are upper-cased to match ServiceId, which upper-cases GetType().Name. A repeated
        /// name would make Dictionary.Add throw.
        /// </summary>
        static private void BuildDbServices()
        {
            m_dbServices = new Dictionary<string, int>();
            m_dbServices.Add("exnServerProjectsHostServices".ToUpper(), 1);
            m_dbServices.Add("exnProjectsHostServices".ToUpper(), 2);
            m_dbServices.Add("cxnProjectsHostServices".ToUpper(), 3);
            m_dbServices.Add("exnMdbProjectsHostServices".ToUpper(), 6);
            m_dbServices.Add("ampProjectsHostServices".ToUpper(), 7);
            m_dbServices.Add("ampSSProjectsHostServices".ToUpper(), 8);
            m_dbServices.Add("ampSASSProjectsHostServices".ToUpper(), 9);
            m_dbServices.Add("aceProjectsHostServices".ToUpper(), 10);
            m_dbServices.Add("bzprcProjectsHostServices".ToUpper(), 11);
            m_dbServices.Add("prjvProjectsHostServices".ToUpper(), 12);
            m_dbServices.Add("exnLibHostServices".ToUpper(), 101);
            m_dbServices.Add("exnServerLibHostServices".ToUpper(), 102);
            m_dbServices.Add("exnMdbLibHostServices".ToUpper(), 103);
            m_dbServices.Add("aceLibHostServices".ToUpper(), 104);
            m_dbServices.Add("ampSASSLibHostServices".ToUpper(), 105);
            m_dbServices.Add("ampSSLibHostServices".ToUpper(), 106);
            m_dbServices.Add("ampLibHostServices".ToUpper(), 107);
            m_dbServices.Add("cxnLibHostServices".ToUpper(), 108);
            m_dbServices.Add("prjvLibHostServices".ToUpper(), 110);
            m_dbServices.Add("bzprcLibHostServices".ToUpper(), 111);
            m_dbServices.Add("exnServerApplicationManagementHostServices".ToUpper(), 1001);
            m_dbServices.Add("exnApplicationManagementHostServices".ToUpper(), 1002);
            m_dbServices.Add("cxnApplicationManagementHostServices".ToUpper(), 1003);
            m_dbServices.Add("ampApplicationManagementHostServices".ToUpper(), 1007);
            m_dbServices.Add("ampSSApplicationManagementHostServices".ToUpper(), 1008);
            m_dbServices.Add("ampSASSApplicationManagementHostServices".ToUpper(), 1009);
            m_dbServices.Add("aceApplicationManagementHostServices".ToUpper(), 1010);
            m_dbServices.Add("bzprcApplicationManagementHostServices".ToUpper(), 1011);
            m_dbServices.Add("prjvApplicationManagementHostServices".ToUpper(), 1012);
        }

        /// <summary>
        /// Override to return false if the constructor should skip CheckDBV2.
        /// </summary>
        protected virtual bool PerformCheckDBEx
        {
            get
            {
                return true;
            }
        }

        protected virtual string OpeningParenthesis
        {
            get
            {
                return "";
            }
        }
        protected virtual string ClosingParenthesis
        {
            get
            {
                return "";
            }
        }

        public virtual bool AllowScriptSave
        {
            get
            {
                return false;
            }
        }
        protected delegate void exnDBUpdate();
        /// <summary>
        /// Ordered update steps: element i-1 takes the database from version i-1 to version i. Null
        /// means no versioned updates.
        /// </summary>
        protected exnDBUpdate[] exnDBUpdateMethodsV2 = null;
        protected delegate bool exnDBUpdateEx(int versionId);
        protected Datastore m_Datastore = null;

        /// <summary>
        /// Lookup is by exact key using the default string comparer; GetMethod returns null for an
        /// unknown id.
        /// </summary>
        protected Dictionary<string, object> m_Methods = new Dictionary<string, object>();

        public Service()
        {
            
        }

        /// <summary>
        /// Order matters, because CheckDBV2 reads exnDBUpdateMethodsV2, which SetDBUpdateInfoV2
        /// fills. These virtual calls run subclass overrides before the subclass constructor body
        /// has run.
        /// </summary>
        public Service(DatastoreSpec dsSpec)
        {
            this.dsSpec = dsSpec.Duplicate(null) as DatastoreSpec;
            this.SetDBUpdateInfo();
            this.SetDBUpdateInfoV2();
            this.CheckDB();                     // Check if database is up to date
            if (this.PerformCheckDBEx)
                this.CheckDBV2();               // Check if database is up to date
        }

        protected virtual void CheckDB()
        {

        }

        #region Services

        public Services Services { get; set; }

        #endregion
        #region Methods

        public object GetMethod(string Id)
        {
            if (m_Methods.ContainsKey(Id))
                return m_Methods[Id];
            else
                return null;
        }

        #endregion

        #region Datastore

        public virtual Datastore Datastore
        {
            get
            {
                return m_Datastore;
            }
        }

        public DatastoreSpec dsSpec { get; set; }

        /// <summary>
        /// Uses the runtime type, so each concrete subclass name needs its own entry. For example,
        /// a class named exnLibHostServices maps to "EXNLIBHOSTSERVICES" and so to 101. An unknown
        /// name is reported through ThrowExceptionSNH, with -1 returned after it.
        /// </summary>
        protected int ServiceId
        {
            get
            {
                string _name = this.GetType().Name.ToUpper();
                if (dbServices.ContainsKey(_name))
                    return dbServices[_name];
                else
                {
                    ilLIB.ThrowExceptionSNH(String.Format("ServiceId not defined ({0})", _name));
                    return -1;
                }
            }
        }
        /// <summary>
        /// Gives 0 without an update list and the fixed 6 with one, whatever the list's length.
        /// </summary>
        protected virtual int CurVersionId
        {
            get
            {
                return exnDBUpdateMethodsV2 == null ? 0 : 6;
            }
        }
        #endregion
        #region ConversionFunctions
        /// <summary>
        /// Quotes the GUID's default hyphenated text in single quotes for use inside SQL strings.
        /// It is virtual so subclasses can change the quoting.
        /// </summary>
        public virtual string GuidToStr(Guid guid)
        {
            return "'" + guid.ToString() + "'";
        }
        /// <summary>
        /// Returns "" without quotes when ilLIB.IsGuid rejects the text.
        /// </summary>
        public string GuidToStr(string guid)
        {
            if (ilLIB.IsGuid(guid))
                return GuidToStr(new Guid(guid));
            return "";
        }
        #endregion
        #region DBTables
        protected virtual void SetDBUpdateInfo()
        {

        }
        protected virtual void BuildDBTablesInfo()
        {

        }
        protected virtual void AppendDBProjectInfo()
        {

        }
        protected virtual string DBScript
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Creates the two integer columns only when the table is missing, then calls
        /// ClearSchemaTables; the update loop makes the same call after each step.
        /// </summary>
        protected  void CreatealcDBStatusEx()
        {
            if (!Datastore.TableExists("alcDBStatusEx"))
            {
                Datastore.CreateTable("alcDBStatusEx", new DBTableColumn[]
                                                {
                                                    new DBTableColumn() { Tp = DBTableColumnType.ctInt, Name = "ServiceId" },
                                                    new DBTableColumn() { Tp = DBTableColumnType.ctInt, Name = "VersionId" }
                                                });

                Datastore.ClearSchemaTables();
            }
        }
        /// <summary>
        /// With no row for this ServiceId, a row with version 0 is inserted and 0 is returned, so a
        /// fresh database runs every step. If several rows match, only the first is read.
        /// </summary>
        private int GetDBVersion()
        {
            CreatealcDBStatusEx();
            DataTable dataTable = Datastore.CreateAndLoadDatatable("ver", String.Format("Select VersionId From alcDBStatusEx Where ServiceId = {0}", ServiceId));
            if (dataTable.Rows.Count == 0)
            {
                Datastore.ExecScript(String.Format("Insert Into alcDBStatusEx (ServiceId, VersionId) Values({0}, 0)", ServiceId));
                return 0;
            }
            else
                return Convert.ToInt32(dataTable.Rows[0]["VersionId"].ToString());

        }

        /// <summary>
        /// The base implementation only reports through ThrowExceptionSNH, and the constructor
        /// always calls it, so every subclass built with a spec must override it.
        /// </summary>
        protected virtual void SetDBUpdateInfoV2()
        {
            ilLIB.ThrowExceptionSNH("Should be implemented in derived classes (SetDBUpdateInfoV2)");
        }
        private void DBUpdateV2()
        {
            if (exnDBUpdateMethodsV2 == null)
                return;
            int curVersion = GetDBVersion();
            // A stored version above the step count means the database is ahead of the code. For
            // example, 7 stored against 6 steps raises the resource message with this service's
            // ToString.
            if (curVersion > exnDBUpdateMethodsV2.Length)
                ilLIB.ThrowException(ilStandardLIB.RsrcMngr.GetStrRsrc("AppVersionLessThanDB") + "\n\r" + this.ToString());
            // With version 2 stored and 5 steps, indexes 2–4 run for versions 3–5. Each version is
            // recorded after its step finishes, so a step that throws leaves the last completed
            // version stored.
            for (int i = curVersion + 1; i <= exnDBUpdateMethodsV2.Length; i++)
            {
                exnDBUpdateMethodsV2[i - 1]();
                Datastore.ExecScript(String.Format("Update alcDBStatusEx Set VersionId = {0} Where ServiceId = {1}", i, ServiceId), (object)null);
                Datastore.ClearSchemaTables();
            }
        }
        /// <summary>
        /// Static, so it is shared by all services. While one check runs, any nested CheckDBV2, for
        /// example from a service built inside an update step, returns without updating, and
        /// finally clears the flag even when a step throws.
        /// </summary>
        protected static bool CheckingDBV2;
        protected virtual void CheckDBV2()
        {
            if (CheckingDBV2)
                return;

            try
            {
                CheckingDBV2 = true;
                DBUpdateV2();
            }
            finally
            {
                CheckingDBV2 = false;
            }
        }
        #endregion
    }
}
