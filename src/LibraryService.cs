/*
 * Serves the shared library tables (measurement parameters, custom measurements, unit aliases,
 * shapes with their params and formulae, rebar types and sizes, structural elements, shapes in
 * structural elements, doc specs) through delegates looked up by tag plus DataItem name. Each load
 * method builds a SELECT, filtered by its parameter object when one is given, and hands it to the
 * Datastore. Each save method passes the changed DataTable to Datastore.UpdateDB with insert,
 * update and delete commands that GetLibCmnds builds from the table's columns and the key fields
 * in the static DBLibraryInfo. That metadata must exist before any save, so the constructor builds
 * it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILVSLib;
using ILVSLib.DataStores;
using System.Data;
using ILStandardLIB;

namespace HostServices
{
    public class LibraryService : Service
    {
        /// <summary>
        /// Builds the table metadata before registering delegates, so GetLibCmnd can find key
        /// fields for any save. Each DataItem gets one load entry under LoadTag and one save entry
        /// under SaveTag, keyed by the tag followed by the enum name.
        /// </summary>
        public LibraryService(DatastoreSpec dsSpec) : base(dsSpec)
        {
            BuildDBTablesInfo();

            m_Methods.Add(Services.LoadTag + DataItem.diParameters.ToString(), new GetData(LoadParameters));
            m_Methods.Add(Services.LoadTag + DataItem.diCustomMeasurements.ToString(), new GetData(LoadCustomMeasurements));
            m_Methods.Add(Services.LoadTag + DataItem.diUnitAliases.ToString(), new GetData(LoadUnitAliases));
            m_Methods.Add(Services.LoadTag + DataItem.diShapes.ToString(), new GetData(LoadShapes));
            m_Methods.Add(Services.LoadTag + DataItem.diShapeParams.ToString(), new GetData(LoadShapeParams));
            m_Methods.Add(Services.LoadTag + DataItem.diShapeFormulae.ToString(), new GetData(LoadShapeFormulae));
            m_Methods.Add(Services.LoadTag + DataItem.diRebarTypes.ToString(), new GetData(LoadRebarTypes));
            m_Methods.Add(Services.LoadTag + DataItem.diStrctrlElmnts.ToString(), new GetData(LoadStrctrlElmnts));
            m_Methods.Add(Services.LoadTag + DataItem.diShapesInStrctrlElmnts.ToString(), new GetData(LoadShapesInStrctrlElmnts));
            m_Methods.Add(Services.LoadTag + DataItem.diRebarSizes.ToString(), new GetData(LoadRebarSizes));
            m_Methods.Add(Services.LoadTag + DataItem.diDocSpecs.ToString(), new GetData(LoadDocSpecs));

            m_Methods.Add(Services.SaveTag + DataItem.diParameters.ToString(), new SaveData(SaveParameters));
            m_Methods.Add(Services.SaveTag + DataItem.diCustomMeasurements.ToString(), new SaveData(SaveCustomMeasurements));
            m_Methods.Add(Services.SaveTag + DataItem.diUnitAliases.ToString(), new SaveData(SaveUnitAliases));
            m_Methods.Add(Services.SaveTag + DataItem.diShapes.ToString(), new SaveData(SaveShapes));
            m_Methods.Add(Services.SaveTag + DataItem.diShapeParams.ToString(), new SaveData(SaveShapeParams));
            m_Methods.Add(Services.SaveTag + DataItem.diShapeFormulae.ToString(), new SaveData(SaveShapeFormulae));
            m_Methods.Add(Services.SaveTag + DataItem.diRebarTypes.ToString(), new SaveData(SaveRebarTypes));
            m_Methods.Add(Services.SaveTag + DataItem.diStrctrlElmnts.ToString(), new SaveData(SaveStrctrlElmnts));
            m_Methods.Add(Services.SaveTag + DataItem.diShapesInStrctrlElmnts.ToString(), new SaveData(SaveShapesInStrctrlElmnts));
            m_Methods.Add(Services.SaveTag + DataItem.diRebarSizes.ToString(), new SaveData(SaveRebarSizes));
            m_Methods.Add(Services.SaveTag + DataItem.diDocSpecs.ToString(), new SaveData(SaveDocSpecs));
        }

        /// <summary>
        /// Reports 1 once SetDBUpdateInfoV2 has filled exnDBUpdateMethodsV2, and 0 while that array
        /// is still null.
        /// </summary>
        protected override int CurVersionId
        {
            get 
            {
                return exnDBUpdateMethodsV2 == null ? 0 : 1; 
            }
        }

        public static string LibraryDB = "LibraryDB";

        /// <summary>
        /// Table metadata shared by every LibraryService instance, null until the first
        /// BuildDBTablesInfo call fills it. Its KeyFields drive the WHERE clauses of the generated
        /// update and delete commands.
        /// </summary>
        public static DBInfo DBLibraryInfo = null;

        /// <summary>
        /// Does its work once per process: later instances find DBLibraryInfo already set and
        /// return at once. Registers each library table with its DataItem and comma-separated key
        /// fields, then the parent-child links between tables.
        /// </summary>
        protected override void BuildDBTablesInfo()
        {
            if (DBLibraryInfo != null)
                return;

            DBLibraryInfo = new DBInfo();
            DBLibraryInfo.DBTables = new List<object>();

            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBDocSpecs, DtItem = DataItem.diDocSpecs, KeyFields = "DSCode,DSDescription" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBMeasurements, DtItem = DataItem.diCustomMeasurements, KeyFields = "MSRMNTGID" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBMeasurementsParams, DtItem = DataItem.diMsrmntParams, KeyFields = "MPNo" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBRebarSizes, DtItem = DataItem.diRebarSizes, KeyFields = "RSCode" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBRebarTypes, DtItem = DataItem.diRebarTypes, KeyFields = "RTId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBShapeFormulae, DtItem = DataItem.diShapeFormulae, KeyFields = "SFId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBShapeParams, DtItem = DataItem.diShapeParams, KeyFields = "SPId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBShapes, DtItem = DataItem.diShapes, KeyFields = "ShpId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBShapesInStrctrlElmnts, DtItem = DataItem.diShapesInStrctrlElmnts, KeyFields = "SEId,ShpId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBStrctrlElmnts, DtItem = DataItem.diStrctrlElmnts, KeyFields = "SEId" });
            DBLibraryInfo.DBTables.Add(new DBProjectTable() { Tbl = DBTbl.alcLIBUnitAliases, DtItem = DataItem.diUnitAliases, KeyFields = "UnitType" });

            // Relationships are keyed by the primary table. alcLIBShapes has three secondaries,
            // linked through ShpId to SFShpId, SPShpId and ShpId. alcLIBStrctrlElmnts has one,
            // linked through SEId.
            DBLibraryInfo.TableRelationships = new Dictionary<DBTbl, List<DBTablesRelation>>();

            List<DBTablesRelation> rel = new List<DBTablesRelation>();
            rel.Add(new DBTablesRelation() { PrimaryTbl = DBTbl.alcLIBShapes, SecondaryTbl = DBTbl.alcLIBShapeFormulae, Fields = new string[,] { { "ShpId", "SFShpId" } } });
            rel.Add(new DBTablesRelation() { PrimaryTbl = DBTbl.alcLIBShapes, SecondaryTbl = DBTbl.alcLIBShapeParams, Fields = new string[,] { { "ShpId", "SPShpId" } } });
            rel.Add(new DBTablesRelation() { PrimaryTbl = DBTbl.alcLIBShapes, SecondaryTbl = DBTbl.alcLIBShapesInStrctrlElmnts, Fields = new string[,] { { "ShpId", "ShpId" } } });
            DBLibraryInfo.TableRelationships.Add(DBTbl.alcLIBShapes, rel);

            rel = new List<DBTablesRelation>();
            rel.Add(new DBTablesRelation() { PrimaryTbl = DBTbl.alcLIBStrctrlElmnts, SecondaryTbl = DBTbl.alcLIBShapesInStrctrlElmnts, Fields = new string[,] { { "SEId", "SEId" } } });
            DBLibraryInfo.TableRelationships.Add(DBTbl.alcLIBStrctrlElmnts, rel);

            AppendDBProjectInfo();
        }

        /// <summary>
        /// Builds one parameterized SQL statement for a table from the DataTable's columns.
        /// Parameters are named @ plus the column name, so DataTable column names must match the
        /// database columns. ReadOnly and AutoIncrement columns are left out of INSERT and UPDATE.
        /// </summary>
        private string GetLibCmnd(DataTable dt, DBTbl libTbl, dbCommand cmnd, string includeFields)
        {
            string tblName = libTbl.ToString();
            string whr = DBLibraryInfo.GetTable(libTbl).KeyFields;

            // Wrapping the list in commas makes IndexOf match whole names only. "SEId,ShpId"
            // becomes ",SEId,ShpId,", so a column ShpId matches ",ShpId," while a column named Id
            // does not. The match ignores case.
            if (includeFields != "")
                includeFields = "," + includeFields + ",";
            // Insert needs no WHERE. For update and delete, each key field becomes an equality
            // test, and the tests are joined with "and".
            if (cmnd != dbCommand.cmndInsert)
            {
                // Update compares keys against @Key_OLD parameters, so the WHERE finds the row by
                // its original key while SET may write a new one. Delete uses @Key directly. For
                // KeyFields "SEId,ShpId", an update gives (SEId = @SEId_OLD) and (ShpId =
                // @ShpId_OLD).
                string keySfx = cmnd == dbCommand.cmndUpdate ? "_OLD" : "";

                string wh = "";
                // Each pass takes the next field off the front of whr until none is left. whr is
                // then replaced by the finished clause.
                while (whr != "")
                {
                    string fld = ilStandardLIB.StrUpToToken(ref whr, ",");
                    wh += (wh == "" ? "" : " and ") + string.Format(" ({0} = @{0}{1}) ", fld, keySfx);
                }

                whr = wh;
            }

            switch (cmnd)
            {
                case dbCommand.cmndInsert:
                    string flds = "";
                    string vals = "";
                    // A column is inserted only if it is writable and, when an include list is
                    // given, named in it.
                    foreach (DataColumn dc in dt.Columns)
                        if (dc.ReadOnly || dc.AutoIncrement || (!string.IsNullOrEmpty(includeFields) && (includeFields.IndexOf("," + dc.ColumnName + ",", StringComparison.InvariantCultureIgnoreCase) < 0)))
                            continue;
                        else
                        {
                            flds += (string.Format(",{0}", dc.ColumnName));
                            vals += (string.Format(",@{0}", dc.ColumnName));
                        }

                    // Both lists were built with a leading comma before each item. Dropping the
                    // first character gives, for example, SEId,ShpId and @SEId,@ShpId.
                    flds = flds.Remove(0, 1);
                    vals = vals.Remove(0, 1);

                    return string.Format("Insert Into {0} ({1}) values ({2})", tblName, flds, vals);
                case dbCommand.cmndUpdate:
                    string upd = "";
                    // Uses the same column filter as insert and produces SET entries such as
                    // ShpId=@ShpId.
                    foreach (DataColumn dc in dt.Columns)
                        if (!dc.ReadOnly && !dc.AutoIncrement && (string.IsNullOrEmpty(includeFields) || !(includeFields.IndexOf("," + dc.ColumnName + ",", StringComparison.InvariantCultureIgnoreCase) < 0)))
                            upd += string.Format(",{0}=@{0}", dc.ColumnName);

                    upd = upd.Remove(0, 1);

                    return string.Format("Update {0} Set {1} Where {2}", tblName, upd, whr);
                case dbCommand.cmndDelete:
                    return string.Format("Delete From {0} Where {1}", tblName, whr);
                // Any other command value yields an empty string.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the three statements in an array indexed by the integer values of cmndInsert,
        /// cmndUpdate and cmndDelete, so those values must fall between 0 and 2. When includeFields
        /// is given, it limits the insert and update columns. Delete uses only the key fields.
        /// </summary>
        public string[] GetLibCmnds(DataTable dt, DBTbl libTbl, string includeFields = "")
        {
            string[] ret = new string[3];
            ret[(int)dbCommand.cmndInsert] = GetLibCmnd(dt, libTbl, dbCommand.cmndInsert, includeFields);
            ret[(int)dbCommand.cmndUpdate] = GetLibCmnd(dt, libTbl, dbCommand.cmndUpdate, includeFields);
            ret[(int)dbCommand.cmndDelete] = GetLibCmnd(dt, libTbl, dbCommand.cmndDelete, includeFields);

            return ret;
        }

        /// <summary>
        /// Imports library default data from an XML file under DefaultData\Library beside the
        /// executing assembly. The file is Lib_ plus the two-letter UI language, with Lib_en.xml as
        /// the fallback. If neither file exists, it returns without importing or notifying. After
        /// LibDataImport runs against this service's datastore, an ltcDefaultDataLoaded
        /// notification is sent.
        /// </summary>
        protected void LoadDefaultData(HashSet<DBTbl> libTables)
        {
            string fld = string.Format("{0}\\DefaultData\\Library\\Lib_", ilStandardLIB.ExecutingAssemblyFolder);
            string fname = string.Format("{0}{1}.xml", fld, ilLIB.LanguageTwoLetters);
            if (!System.IO.File.Exists(fname))
                fname = string.Format("{0}{1}.xml", fld, "en");

            if (!System.IO.File.Exists(fname))
                return;

            if (libTables == null)
                libTables = DBTablesSet.MainLibTables;

            DataSet ds = new DataSet();
            ds.ReadXml(fname);

            LibItems itms = new LibItems(ds, true);
            if (itms != null)
            {
                LibDataImport imp = new LibDataImport();
                imp.Import(dsSpec, itms.Items.ToList(), ds);
                Notifications.NotificationsManager.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.ltcDefaultDataLoaded, null));
            }
        }

        #region Data retrieval/saving methods

        /// <summary>
        /// Loads every measurement parameter row with no filter, ignoring prms. The rebar type,
        /// structural element, rebar size and unit alias loaders below work the same way for their
        /// tables.
        /// </summary>
        public virtual DataTable LoadParameters(Guid operationId, object prms, object txn = null)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBMeasurementsParams.ToString(), "Select * From " + DBTbl.alcLIBMeasurementsParams.ToString(), txn);
            return dt;
        }

        /// <summary>
        /// Writes added, changed and deleted rows through UpdateDB, using every writable column of
        /// alcLIBMeasurementsParams and keyed on MPNo. The other plain save methods follow the same
        /// pattern with their own table's keys.
        /// </summary>
        public virtual void SaveParameters(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBMeasurementsParams), txn, null, null);
        }

        public virtual DataTable LoadRebarTypes(Guid operationId, object prms, object txn = null)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBRebarTypes.ToString(), "Select * From " + DBTbl.alcLIBRebarTypes.ToString(), txn);
            return dt;
        }

        public virtual void SaveRebarTypes(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBRebarTypes), txn, null, null);
        }

        public DataTable LoadStrctrlElmnts(Guid operationId, object prms, object txn = null)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBStrctrlElmnts.ToString(), "Select * From " + DBTbl.alcLIBStrctrlElmnts.ToString(), txn);
            return dt;
        }

        public void SaveStrctrlElmnts(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBStrctrlElmnts), txn, null, null);
        }

        public DataTable LoadRebarSizes(Guid operationId, object prms, object txn = null)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBRebarSizes.ToString(), "Select * From " + DBTbl.alcLIBRebarSizes.ToString(), txn);
            return dt;
        }

        public void SaveRebarSizes(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBRebarSizes), txn, null, null);
        }

        /// <summary>
        /// Returns every custom measurement, unless prms is a CustomMsrmntsParams with VisibleOnly
        /// set. In that case only rows with MSRMNTIsVisible = 1 come back.
        /// </summary>
        public DataTable LoadCustomMeasurements(Guid operationId, object prms, object txn = null)
        {
            string whr = string.Empty;
            CustomMsrmntsParams cprms = prms as CustomMsrmntsParams;
            if (cprms != null)
            {
                if (cprms.VisibleOnly)
                    whr = "MSRMNTIsVisible = 1";
            }

            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBMeasurements.ToString(), "Select * From " + DBTbl.alcLIBMeasurements.ToString() + (string.IsNullOrEmpty(whr) ? string.Empty : " Where " + whr), txn);
            return dt;
        }

        /// <summary>
        /// Marks every non-deleted row visible before saving, so rows written here appear in
        /// VisibleOnly loads. Deleted rows are skipped because reading a field of a deleted DataRow
        /// throws.
        /// </summary>
        public void SaveCustomMeasurements(Guid operationId, DataTable dt, object prms, object txn)
        {
            foreach (DataRow dr in dt.Rows)
                if (dr.RowState != DataRowState.Deleted && dr["MSRMNTIsVisible"].ToString() != "1")
                    dr["MSRMNTIsVisible"] = 1;

            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBMeasurements), txn, null, null);
        }

        public DataTable LoadUnitAliases(Guid operationId, object prms, object txn = null)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBUnitAliases.ToString(), "Select * From " + DBTbl.alcLIBUnitAliases.ToString(), txn);
            return dt;
        }

        public void SaveUnitAliases(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBUnitAliases), txn, null, null);
        }

        /// <summary>
        /// Joins the ids, each formatted by GuidToStr, with commas for use inside an SQL In list,
        /// so two ids give "g1,g2". An empty list gives an empty string, which is why callers check
        /// Count first.
        /// </summary>
        private string GetShapeIds(List<Guid> shapeIds)
        {
            string ret = "";
            foreach (Guid g in shapeIds)
                ret += (ret == "" ? "" : ",") + GuidToStr(g);

            return ret;
        }

        /// <summary>
        /// With a ShapesParams holding at least one id, only those shapes load. With null, another
        /// parameter type, or a null or empty list, every shape loads.
        /// </summary>
        public virtual DataTable LoadShapes(Guid operationId, object prms, object txn = null)
        {
            string cmnd = "Select alcLIBShapes.* From alcLIBShapes";
            ShapesParams shapesPrms = prms as ShapesParams;
            if (shapesPrms != null)
                if (shapesPrms.ShapeIds != null && shapesPrms.ShapeIds.Count > 0)
                    cmnd += string.Format(" Where ShpId In ({0}) ", GetShapeIds(shapesPrms.ShapeIds));

            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBShapes.ToString(), cmnd, txn);
            return dt;
        }

        public virtual void SaveShapes(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBShapes), txn, null, null);
        }

        /// <summary>
        /// Filters on SPShpId, the column that links a parameter to its shape, under the same rules
        /// as LoadShapes.
        /// </summary>
        public virtual DataTable LoadShapeParams(Guid operationId, object prms, object txn = null)
        {
            string whr = "";
            ShapesParams shapesPrms = prms as ShapesParams;
            if (shapesPrms != null)
                if (shapesPrms.ShapeIds != null && shapesPrms.ShapeIds.Count > 0)
                    whr = string.Format(" Where SPShpId In ({0}) ", GetShapeIds(shapesPrms.ShapeIds));

            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBShapeParams.ToString(), "Select * From " + DBTbl.alcLIBShapeParams.ToString() + whr, txn);
            return dt;
        }

        public virtual void SaveShapeParams(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBShapeParams), txn, null, null);
        }

        /// <summary>
        /// Uses the same filtering as LoadShapeParams, on SFShpId.
        /// </summary>
        public virtual DataTable LoadShapeFormulae(Guid operationId, object prms, object txn = null)
        {
            string whr = "";
            ShapesParams shapesPrms = prms as ShapesParams;
            if (shapesPrms != null)
                if (shapesPrms.ShapeIds != null && shapesPrms.ShapeIds.Count > 0)
                    whr = string.Format(" Where SFShpId In ({0}) ", GetShapeIds(shapesPrms.ShapeIds));

            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBShapeFormulae.ToString(), "Select * From " + DBTbl.alcLIBShapeFormulae.ToString() + whr, txn);
            return dt;
        }

        /// <summary>
        /// A non-empty SEId takes precedence, and the ShapeIds list is then ignored. Only without
        /// an SEId does a non-empty ShapeIds list filter by shape. Otherwise all rows load.
        /// </summary>
        public DataTable LoadShapesInStrctrlElmnts(Guid operationId, object prms, object txn = null)
        {
            string whr = "";
            ShapesInStrctrlElmntsLoadParams loadPrms = prms as ShapesInStrctrlElmntsLoadParams;
            if (loadPrms != null)
                if (loadPrms.SEId != Guid.Empty)
                    whr = string.Format(" where (alcLIBShapesInStrctrlElmnts.SEId = {0}) ", GuidToStr(loadPrms.SEId));
                else if (loadPrms.ShapeIds != null && loadPrms.ShapeIds.Count > 0)
                    whr = string.Format(" Where (alcLIBShapesInStrctrlElmnts.ShpId In ({0})) ", GetShapeIds(loadPrms.ShapeIds));
            string cmnd = "Select * From alcLIBShapesInStrctrlElmnts " + whr;
            
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBShapesInStrctrlElmnts.ToString(), cmnd, txn);
            return dt;
        }

        public void SaveShapesInStrctrlElmnts(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBShapesInStrctrlElmnts, "SEId,ShpId"), txn, null, null);
        }

        public virtual void SaveShapeFormulae(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBShapeFormulae), txn, null, null);
        }

        /// <summary>
        /// Filter precedence is LoadEmpty, then Id, then Code, and at most one condition is
        /// applied. Code is embedded as a literal with its single quotes doubled, so A'B becomes
        /// 'A''B'.
        /// </summary>
        public DataTable LoadDocSpecs(Guid operationId, object prms, object txn = null)
        {
            string whr = "";
            string flds = "*";
            DocSpecsParams loadPrms = prms as DocSpecsParams;
            if (loadPrms != null)
            {
                if (loadPrms.LoadEmpty)
                    whr = string.Format(" (alcLIBDocSpecs.DSId = {0}) ", GuidToStr(Guid.Empty));
                else if (loadPrms.Id != Guid.Empty)
                    whr = string.Format(" (alcLIBDocSpecs.DSId = {0}) ", GuidToStr(loadPrms.Id));
                else
                    if (!string.IsNullOrEmpty(loadPrms.Code))
                        whr = string.Format(" (alcLIBDocSpecs.DSCode = '{0}') ", loadPrms.Code.Replace("'", "''"));

                if (whr != "")
                    whr = " Where " + whr;

                // The field list goes into the SELECT text as it stands, so it must pass
                // IsFieldNameList. Otherwise an ArgumentException naming prms is thrown and no
                // query runs. A valid list replaces the default *.
                if (!string.IsNullOrEmpty(loadPrms.FieldsToLoad))
                {
                    if (!IsFieldNameList(loadPrms.FieldsToLoad))
                        throw new ArgumentException("Invalid field name list.", "prms");
                    flds = loadPrms.FieldsToLoad;
                }
            }

            string cmnd = string.Format("Select {0} From {1} {2}", flds, DBTbl.alcLIBDocSpecs.ToString(), whr);
            DataTable dt = Datastore.CreateAndLoadDatatable(DBTbl.alcLIBDocSpecs.ToString(), cmnd, txn);
            return dt;
        }

        /// <summary>
        /// Accepts a comma-separated list whose trimmed entries are all non-empty and contain only
        /// letters, digits, underscore, dot or asterisk. "DSCode, DSDescription" passes. "DSCode,"
        /// fails on its empty last entry, and "DSCode;X" fails on the semicolon.
        /// </summary>
        private static bool IsFieldNameList(string fields)
        {
            foreach (string f in fields.Split(','))
            {
                string name = f.Trim();
                if (name == "" || !name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '*'))
                    return false;
            }
            return true;
        }

        public void SaveDocSpecs(Guid operationId, DataTable dt, object prms, object txn)
        {
            Datastore.UpdateDB(dt, dt.TableName, GetLibCmnds(dt, DBTbl.alcLIBDocSpecs), txn, null, null);
        }

        #endregion Data retrieval/saving methods

        #region DB Updates

        /// <summary>
        /// Adds the integer column ShpSidesNo to alcLIBShapes only when it is missing, so running
        /// this on an already updated database changes nothing.
        /// </summary>
        protected virtual void dbUpdateV2_00_01()
        {
            if (!Datastore.ColumnExists("alcLIBShapes", "ShpSidesNo"))
                Datastore.AddColumns(new DBTableColumn[] { new DBTableColumn { TableName = "alcLIBShapes", Tp = DBTableColumnType.Int, Name = "ShpSidesNo" } });
        }

        /// <summary>
        /// Registers the V2 update steps. Once this array is set, CurVersionId reports 1.
        /// </summary>
        protected override void SetDBUpdateInfoV2()
        {
            exnDBUpdateMethodsV2 = new exnDBUpdate[] { dbUpdateV2_00_01 };
        }
        #endregion DB Updates
    }
}
