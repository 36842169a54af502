/*
 * Caches library reference tables loaded through a Services object and adds shape import and
 * bulk-edit helpers on top of that cache. GetLib keeps one shared instance and registers it for
 * notifications; HandleNotification then either drops every cached table or hands the instance
 * back to whoever asks for it. Each table property loads its data on first read and returns the
 * first table of the cached DataSet until ClearTables runs. ImportShapes reads an XML DataSet,
 * marks which structural elements and shapes are new, gives a new identity to each shape that
 * already exists, and saves through the same Services object. Custom measurement parameters and
 * functions are stored as XML strings and are rebuilt into typed DataTables by
 * CustomMeasurementTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using ILStandardLIB;
using ILVSLib;

namespace HostServices
{
    /// <summary>
    /// Acts as a notification client so the shared library cache can be flushed or located without
    /// a direct reference to it.
    /// </summary>
    public class LibData : INotificationClient
    {
        /// <summary>
        /// Created once in the constructor from the datastore spec; every load and save below goes
        /// through it.
        /// </summary>
        private Services m_Services;

        public static string ShapeFormulaLenCode = "Len";
        /// <summary>
        /// Used as a column name in the measurement parameters table built by
        /// CustomMeasurementTable.
        /// </summary>
        public static string GetValueInDrawing = "GetValueInDrawing";
        /// <summary>
        /// Doc spec code used to filter the DocSpecs load for RebarTablesSpecs; Msrmnts2dTableSpec
        /// plays the same role for Msrmnt2dTablesSpecs.
        /// </summary>
        public static string RebarTableSpec = "RebarTableSpec";
        public static string Msrmnts2dTableSpec = "Msrmnts2dTableSpec";
        /// <summary>
        /// Counts LibData instances created in this process; each instance copies the count at
        /// construction into m_Cntr.
        /// </summary>
        public static int m_GlobalCntr = 0;
        private static LibData m_LibData = null;

        /// <summary>
        /// The dsSpec is used only when no instance exists yet; later calls return the existing
        /// instance whatever spec they pass.
        /// </summary>
        public static LibData GetLib(DatastoreSpec dsSpec)
        {
            if (m_LibData == null)
            {
                m_LibData = new LibData(dsSpec);
                // Registering the instance lets a clear-tables notification (lncClearTables) drop its cached tables.
                Notifications.NotificationsManager.AddNotificationClient(m_LibData);
            }
            return m_LibData;
        }

        /// <summary>
        /// Unregisters and forgets the shared instance, so the next GetLib builds a new one with
        /// fresh caches.
        /// </summary>
        public static void ClearLib()
        {
            Notifications.NotificationsManager.RemoveNotificationClient(m_LibData);
            m_LibData = null;
        }

        public Guid NtfctnClientId
        {
            get { return Guid.Empty; }
        }

        public Guid NtfctnGroupId
        {
            get { return Guid.Empty; }
        }

        public NotificationClientClass NtfctnClass
        {
            get { return NotificationClientClass.Library; }
        }

        public ILVSLib.Datastores.Datastore LibDatastore
        {
            get
            {
                return m_Services.LibHostServices.Datastore; 
            }
        }

        public Services Services
        {
            get
            {
                return m_Services; 
            }
        }

        /// <summary>
        /// Each DataSet below stays null until its property is first read and becomes null again in
        /// ClearTables.
        /// </summary>
        DataSet m_MeasurementsParams = null;
        DataSet m_CustomMeasurements = null;
        DataSet m_UnitAliases = null;
        DataSet m_Shapes = null;
        DataSet m_RebarTypes = null;
        DataSet m_StrctrlElmnts = null;
        DataSet m_RebarSizes = null;
        DataSet m_RebarTablesSpecs = null;
        DataSet m_Msrmnt2dTablesSpecs = null;
        DataSet m_DocSpecs = null;
        /// <summary>
        /// Built from UnitAliases on first read and cleared with the other caches.
        /// </summary>
        Dictionary<string, string> m_BaseToDisplayUnit = null;
        private int m_Cntr = 0;

        public LibData(DatastoreSpec dsSpec)
        {
            m_Services = new Services(new ExnDataStores { Lib = dsSpec });
            m_GlobalCntr++;
            m_Cntr = m_GlobalCntr;
        }

        /// <summary>
        /// Not cached: each call loads five data items whose parallel arrays line up by index, the
        /// three shape items sharing one ShapesParams and structural elements loading with no
        /// parameters.
        /// </summary>
        public DataSet LoadShapes(List<Guid> shapesIds)
        {
            ShapesParams shapesParams = new ShapesParams { ShapeIds = shapesIds };
            var ds = m_Services.LoadData(Guid.Empty, null,
                new DataItem[] { DataItem.diShapes, DataItem.diShapeParams, DataItem.diShapeFormulae, DataItem.diShapesInStrctrlElmnts, DataItem.diStrctrlElmnts },
                new string[] { null, null, null, null, null },
                new object[] { shapesParams, shapesParams, shapesParams, new ShapesInStrctrlElmntsLoadParams { ShapeIds = shapesIds }, null },
                ObjectUseMode.None, null);
            return ds;

        }

        /// <summary>
        /// Writes the changed rows of the given DataSet; ImportShapes and ReplaceShapesDescription
        /// both end here.
        /// </summary>
        public void SaveData(DataSet ds)
        {
            m_Services.SaveData(Guid.Empty, ds, null, null, null, true, false);
        }

        public DataTable Shapes
        {
            get
            {
                // The wait cursor is shown only for this load and is restored in finally even if
                // LoadData throws.
                if (m_Shapes == null)
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        m_Shapes = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diShapes }, null, null, ObjectUseMode.None, null);
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
                return m_Shapes.Tables[0];
            }
        }

        public DataTable MeasurementsParams
        {
            get
            {
                if (m_MeasurementsParams == null)
                    m_MeasurementsParams = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diParameters }, null, null, ObjectUseMode.None, null);
                return m_MeasurementsParams.Tables[0];
            }
        }

        /// <summary>
        /// Only custom measurements flagged visible are loaded, so CustomMeasurementTable cannot
        /// find a hidden one by id.
        /// </summary>
        public DataTable Measurements
        {
            get
            {
                if (m_CustomMeasurements == null)
                    m_CustomMeasurements = m_Services.LoadData(Guid.Empty, null,
                        new DataItem[] { DataItem.diCustomMeasurements },
                        null, new object[] { new CustomMsrmntsParams { VisibleOnly = true } }
                        , ObjectUseMode.None, null);

                return m_CustomMeasurements.Tables[0];
            }
        }

        public DataTable StrctrlElmnts
        {
            get
            {
                if (m_StrctrlElmnts == null)
                    m_StrctrlElmnts = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diStrctrlElmnts }, null, null, ObjectUseMode.None, null);

                return m_StrctrlElmnts.Tables[0];
            }
        }

        public DataTable RebarTypes
        {
            get
            {
                if (m_RebarTypes == null)
                    m_RebarTypes = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diRebarTypes }, null, null, ObjectUseMode.None, null);

                return m_RebarTypes.Tables[0];
            }
        }

        public DataTable RebarSizes
        {
            get
            {
                if (m_RebarSizes == null)
                    m_RebarSizes = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diRebarSizes }, null, null, ObjectUseMode.None, null);

                return m_RebarSizes.Tables[0];
            }
        }

        /// <summary>
        /// Maps each unit to its alias with surrounding spaces trimmed; a null alias maps to an
        /// empty string. A row with Unit "m" and UnitAlias " m " gives the entry "m" to "m". Two
        /// rows with the same Unit make Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string> BaseToDisplayUnit
        {
            get
            {
                if (m_BaseToDisplayUnit == null)
                {
                    m_BaseToDisplayUnit = new Dictionary<string, string>();
                    foreach (DataRow rwUnitAlias in this.UnitAliases.Rows)
                        m_BaseToDisplayUnit.Add(rwUnitAlias["Unit"].ToString(), rwUnitAlias["UnitAlias"] != DBNull.Value ? rwUnitAlias["UnitAlias"].ToString().Trim() : "");
                }
                return m_BaseToDisplayUnit;
            }
        }

        public DataTable UnitAliases
        {
            get
            {
                if (m_UnitAliases == null)
                    m_UnitAliases = m_Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diUnitAliases }, null, null, ObjectUseMode.None, null);

                return m_UnitAliases.Tables[0];
            }
        }

        /// <summary>
        /// Loads doc specs with no filter, while the next two properties load the same data item
        /// filtered by code and limited to three fields, each in its own cache.
        /// </summary>
        public DataTable DocSpecs
        {
            get
            {
                if (m_DocSpecs == null)
                    m_DocSpecs = m_Services.LoadData(Guid.Empty, null,
                        new DataItem[] { DataItem.diDocSpecs },
                        new string[] { null }, new object[] { null }
                        , ObjectUseMode.None, null);


                return m_DocSpecs.Tables[0];
            }
        }

        public DataTable RebarTablesSpecs
        {
            get
            {
                if (m_RebarTablesSpecs == null)
                    m_RebarTablesSpecs = m_Services.LoadData(Guid.Empty, null,
                        new DataItem[] { DataItem.diDocSpecs },
                        new string[] { null }, new object[] { new DocSpecsParams { Code = RebarTableSpec, FieldsToLoad = "DSId,DSCode,DSDescription" } }
                        , ObjectUseMode.None, null);

                return m_RebarTablesSpecs.Tables[0];
            }
        }

        public DataTable Msrmnt2dTablesSpecs
        {
            get
            {
                if (m_Msrmnt2dTablesSpecs == null)
                    m_Msrmnt2dTablesSpecs = m_Services.LoadData(Guid.Empty, null,
                        new DataItem[] { DataItem.diDocSpecs },
                        new string[] { null }, new object[] { new DocSpecsParams { Code = Msrmnts2dTableSpec, FieldsToLoad = "DSId,DSCode,DSDescription" } }
                        , ObjectUseMode.None, null);

                return m_Msrmnt2dTablesSpecs.Tables[0];
            }
        }

        /// <summary>
        /// GetWhat chooses the schema: "MSRMNTParams" gives Code, Descr, Value and a
        /// GetValueInDrawing flag, and any other value gives Descr and Func. The rows come from the
        /// Data XML when it is not empty, otherwise from the XML stored in the Measurements column
        /// named by GetWhat.
        /// </summary>
        public DataTable CustomMeasurementTable(string aMSRMNTGID, string GetWhat, string Data)
        {
            var dtCustoms = new DataTable(GetWhat);
            if (GetWhat == "MSRMNTParams")
            {
                // Gives each new row a GetValueInDrawing of 0 instead of DBNull.
                dtCustoms.TableNewRow += new DataTableNewRowEventHandler(MSRMNTParams_TableNewRow);
                var clm = dtCustoms.Columns.Add("Code", typeof(string));
                clm.MaxLength = 10;
                clm = dtCustoms.Columns.Add("Descr", typeof(string));
                clm.MaxLength = 100;
                dtCustoms.Columns.Add("Value", typeof(double));
                dtCustoms.Columns.Add(GetValueInDrawing, typeof(Int32));
            }
            else
            {
                var clm = dtCustoms.Columns.Add("Descr", typeof(string));
                clm.MaxLength = 100;
                clm = dtCustoms.Columns.Add("Func", typeof(string));
                clm.MaxLength = 500;
            }
            // Data is compared against "" only, so a null Data takes this branch and fails at
            // GetBytes.
            if (Data != "")
            {
                byte[] encodedString = new UTF8Encoding(true).GetBytes(Data);
                MemoryStream ms = new MemoryStream(encodedString);
                ms.Position = 0;
                dtCustoms.ReadXml(ms);
            }
            else
            {
                // Exactly one matching measurement is required; with none or several the table is
                // returned empty with its schema.
                var aCustoms = this.Measurements.Select(string.Format("MSRMNTGID = '{0}'", aMSRMNTGID));
                if (aCustoms.Length == 1)
                {
                    byte[] encodedString = new UTF8Encoding(true).GetBytes(aCustoms[0][GetWhat].ToString());
                    MemoryStream ms = new MemoryStream(encodedString);
                    ms.Position = 0;
                    dtCustoms.ReadXml(ms);
                }
            }
            // Stored functions are converted by Func2View for display before the table is handed
            // out.
            if (GetWhat.IsEqual("MSRMNTFuncs"))
            {
                foreach (DataRow rw in dtCustoms.Rows)
                {
                    if (rw["Func"] != DBNull.Value)
                        rw["Func"] = rw["Func"].ToString().Func2View();
                }
            }
            return dtCustoms;
        }

        /// <summary>
        /// Handler attached only to the parameters schema.
        /// </summary>
        void MSRMNTParams_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            e.Row[GetValueInDrawing] = 0;
        }

        /// <summary>
        /// Builds the help text listing every parameter name usable in a measurement formula. Type
        /// 1 lists only the result line; other types add the length and area lines. For type 1 with
        /// one library parameter MPNo 1 described as "Width", the text is the result line followed
        /// by "\nP1 : Width". Custom parameters follow, named by their own Code.
        /// </summary>
        public string GetParamsHelp(int msrmntType, string CustomMeasurementId)
        {
            var lst = string.Format("R/RL/RR : {0}" + (msrmntType == 1 ? "" : "\nL/LL/LR : {1}") + (msrmntType == 1 ? "" : "\nA/AL/AR : {2}"),
                ilStandardLIB.RsrcMngr.rsrcGetMessage("Result"),
                ilStandardLIB.RsrcMngr.rsrcGetMessage("Length"),
                ilStandardLIB.RsrcMngr.rsrcGetMessage("Area"));
            var dt = MeasurementsParams;
            foreach (DataRow rw in dt.Rows)
                lst += string.Format("\nP{0} : {1}", rw["MPNo"].ToString(), rw["MPDescr"].ToString());

            // An empty id skips the custom parameters; a non-empty id that matches no measurement
            // adds nothing.
            if (CustomMeasurementId != "")
            {
                dt = CustomMeasurementTable(CustomMeasurementId, "MSRMNTParams", "");
                foreach (DataRow rw in dt.Rows)
                    lst += string.Format("\n{0} : {1}", rw["Code"].ToString(), rw["Descr"].ToString());
            }
            return lst;
        }

        /// <summary>
        /// Nulls every cache field, including the unit dictionary, so the next read of any property
        /// reloads from the datastore.
        /// </summary>
        private void ClearTables()
        {
            m_CustomMeasurements = null;
            m_MeasurementsParams = null;
            m_UnitAliases = null;
            m_RebarTypes = null;
            m_StrctrlElmnts = null;
            m_RebarSizes = null;
            m_BaseToDisplayUnit = null;
            m_Shapes = null;
            m_RebarTablesSpecs = null;
            m_Msrmnt2dTablesSpecs = null;
            m_DocSpecs = null;
        }

        /// <summary>
        /// Turns the shape at rowNo into a new shape: a new ShpId, rows marked Added, and a code
        /// ending in an underscore, with child rows moved to the new id.
        /// </summary>
        public Guid SetNew(DataSet ds, int rowNo)
        {
            Guid newGuid = Guid.NewGuid();

            DataRow rwShape = ds.Tables["alcLIBShapes"].Rows[rowNo];
            // The old id must be read before it is overwritten because the child rows are found by
            // it.
            Guid oldGuid = new Guid(rwShape["ShpId"].ToString());
            if (rwShape.RowState != DataRowState.Added)
                rwShape.SetAdded();
            rwShape["ShpId"] = newGuid;
            string str = rwShape["ShpCode"].ToString();
            string cExtra = "_";
            // Keeps the code within 20 characters where it can: "ABC" becomes "ABC_", and a
            // 20-character code loses its last character before the underscore is added, staying
            // at 20.
            int to_remove = (str.Length + cExtra.Length) - 20;
            if (to_remove > 0)
                str = str.Remove(str.Length - to_remove, cExtra.Length);
            rwShape["ShpCode"] = str + cExtra;

            // Parameter and formula rows also get new primary keys, while link rows below only
            // change their shape id; rows already in a changed state keep it.
            DataRow[] rows = ds.Tables["alcLIBShapeParams"].Select(string.Format("SPShpId = '{0}'", oldGuid));
            foreach (DataRow rw in rows)
            {
                if (rw.RowState == DataRowState.Unchanged)
                    rw.SetAdded();
                rw["SPId"] = Guid.NewGuid();
                rw["SPShpId"] = newGuid;
            }
            rows = ds.Tables["alcLIBShapeFormulae"].Select(string.Format("SFShpId = '{0}'", oldGuid));
            foreach (DataRow rw in rows)
            {
                if (rw.RowState == DataRowState.Unchanged)
                    rw.SetAdded();
                rw["SFId"] = Guid.NewGuid();
                rw["SFShpId"] = newGuid;
            }
            rows = ds.Tables["alcLIBShapesInStrctrlElmnts"].Select(string.Format("ShpId = '{0}'", oldGuid));
            foreach (DataRow rw in rows)
            {
                if (rw.RowState == DataRowState.Unchanged)
                    rw.SetAdded();
                rw["ShpId"] = newGuid;
            }
            return newGuid;
        }

        /// <summary>
        /// ReadXml leaves every row Added, so AcceptChanges resets them and only elements whose
        /// SEId is not already in the library are marked Added again.
        /// </summary>
        private void ImportStrctrlElmnts(DataSet ds)
        {
            var tb = ds.Tables["alcLIBStrctrlElmnts"];
            tb.AcceptChanges();
            foreach (DataRow rw in tb.Rows)
            {
                DataRow[] rowsLib = this.StrctrlElmnts.Select(string.Format("SEId = '{0}'", rw["SEId"]));
                if (rowsLib.Length == 0)
                    rw.SetAdded();
            }
        }
        /// <summary>
        /// Structural elements are handled first so that new elements are marked Added in the same
        /// DataSet the shapes are saved with.
        /// </summary>
        public void ImportShapes(string fileName)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                DataSet ds = new DataSet("Shapes");
                ds.ReadXml(fileName);
                ImportStrctrlElmnts(ds);
                DataTable tb = ds.Tables["alcLIBShapes"];
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    // A shape whose ShpId is already in the library is kept as a copy under a new
                    // id via SetNew; other shapes keep their ids and stay Added from ReadXml.
                    DataRow[] rows = this.Shapes.Select(string.Format("ShpId = '{0}'", tb.Rows[i]["ShpId"]));
                    if (rows.Length != 0)
                        SetNew(ds, i);
                }
                this.SaveData(ds);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads rows from row 2 of the sheet: column 1 holds the shape id and column 4 the new
        /// description. The loop stops at the first row whose column 1 yields Guid.Empty.
        /// </summary>
        public void ReplaceShapesDescription(string xlsFileName)
        {
            if (!File.Exists(xlsFileName)) return;

            ExcelFile xls = new XlsFile(xlsFileName, true);
            int ir = 2;
            while (true)
            {
                var aShpId = xls.GetCellValue(ir, 1).GetGuid();
                if (aShpId == Guid.Empty)
                    break;
                DataRow[] rows = this.Shapes.Select(string.Format("ShpId = '{0}'", aShpId));
                // Only a single exact id match is updated, and an empty description cell leaves
                // the existing one as it is.
                if (rows.Length == 1)
                {
                    var descr = xls.GetCellValue(ir, 4);
                    if (descr != null && !string.IsNullOrEmpty(descr.ToString()))
                        rows[0]["ShpDescr"] = descr.ToString();
                }
                ir++;
            }
            // Saves the cached shapes DataSet, which holds the rows edited above.
            this.SaveData(this.m_Shapes);
        }

        /// <summary>
        /// Messages that are not library notifications are ignored; every path returns true.
        /// </summary>
        public bool HandleNotification(INotificationMessage message)
        {
            LibraryNotificationMessage msg = message as LibraryNotificationMessage;
            if (msg == null) return true;

            switch (msg.Code)
            {
                case LibraryNotificationCode.lncClearTables:
                    ClearTables();
                    break;
                case LibraryNotificationCode.AskLibData:
                    // Returns this instance to the sender through the message.
                    msg.RetData = this;
                    break;
                default:
                    break;
            }
            return true;
        }
    }

    /// <summary>
    /// Load parameter for custom measurements; Measurements sets VisibleOnly to true.
    /// </summary>
    public class CustomMsrmntsParams
    {
        public Boolean VisibleOnly { get; set; }
    }
}
