/*
 * Maps project data items to database reads and writes for one project store. The constructor
 * registers load, save and script-preparation delegates in m_Methods, each keyed by a Services tag
 * joined with a DataItem, and each handler builds SQL scoped to the current project id set through
 * SetProjGID. Many tables pair a domain row with a tree row, so their saves go through UpdateDB
 * with RowUpdatingTreeEx or RowUpdatingWBS, which write the matching alcTMTreesEx or alcTMTrees
 * row on the same transaction object. The static DBProjectInfo catalogue of project tables and
 * relations is built once and drives sheet deletion, whole-project load and save, and key
 * selection. Schema upgrades run as ordered steps, either DBVersions with exnDBUpdateMethods in
 * DBUpdate or the exnDBUpdateMethodsV2 array filled by SetDBUpdateInfoV2, and many virtual members
 * return neutral defaults for subclasses to override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using HostServices.ProjectHostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.DataStores;
using ILVSLib.Datastores;
using Datastore = ILVSLib.Datastores.Datastore;

namespace HostServices
{
	/// <summary>
	/// Project-data service over a single store. Most queries are filtered by m_projGID, so
	/// SetProjGID must run before the load and save handlers; LoadProjectTables and
	/// SaveProjectTables call it themselves. Members that depend on the application, such as
	/// AppMode, the version lists, MSRMNTOwnerGID, project selection and import, are virtual and
	/// return neutral values here.
	/// </summary>
	public class ProjectsService : Service
	{
		public static string ProjectsDB = "ProjectsDB";
		protected static bool CheckingDB = false;
		public static bool CheckDBAtStart = false;
		protected const string DuplicatingProject = "DuplicatingProject";
		public const string ImportingProject = "ImportingProject";
		/// <summary>
		/// Handed by ExportProject to LoadProjectTables as its prms value; LoadProjectTables does
		/// not read prms.
		/// </summary>
		public const string ExportingProject = "ExportingProject";
		public const string EditableWPsMeasurementsColumns = "MeasurementVisible;Qnt;WPDescr";
		protected static string TemplateParamsCode = "TMPLTPRMS";

		/// <summary>
		/// Shared catalogue of project tables and relations. Because it is static,
		/// BuildDBTablesInfo fills it once per process and every instance, whatever its subclass,
		/// reads the same object.
		/// </summary>
		public static DBInfo DBProjectInfo = null;

		/// <summary>
		/// Two-character prefix that RowUpdatingWBS puts in front of characters 2 and 3 of a WBS
		/// row's ObjType when it inserts the alcTMTrees row; the constructor sets it to "00".
		/// </summary>
		public string Module { get; set; }

		/// <summary>
		/// Option keys written into the field-spec strings built by the Prep methods, in the form
		/// "IncludeFields=a,b;ExcludeFields=ObjId".
		/// </summary>
		public static string IncludeFields = "IncludeFields";
		public static string ExcludeFields = "ExcludeFields";

		/// <summary>
		/// Doubles every single quote so a value can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s. A null value is returned unchanged, and string.Format renders it as empty
		/// text.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Static cache for TMTreesExTableFields, shared by all instances; it is filled while it
		/// still equals "".
		/// </summary>
		private static string m_TMTreesExTableFields = "";
		/// <summary>
		/// Returns the alcTMTreesEx column names as one comma list; e.g. a table with columns
		/// ObjGID and ObjType yields "ObjGID,ObjType". Save and Prep methods use it to keep tree
		/// columns out of domain-table commands, because RowUpdatingTreeEx or a separate tree
		/// command writes them. The first call loads through txn and caches the result for the
		/// whole process.
		/// </summary>
		protected string TMTreesExTableFields(object txn)
		{
			if (m_TMTreesExTableFields == "")
			{
				// Only the Columns collection of this table is read; its rows are ignored.
				DataTable dt = Datastore.CreateAndLoadDatatable("temp",
													 string.Format("select * from alcTMTreesEx Where ObjTreeRootGID = {0}", GuidToStr(System.Guid.Empty)),
													 txn);
				foreach (DataColumn col in dt.Columns)
					m_TMTreesExTableFields += (m_TMTreesExTableFields == "" ? "" : ",") + col.ColumnName;
			}
			return m_TMTreesExTableFields;
		}
		/// <summary>
		/// Same caching scheme, for the alcPMDrawings column list that LoadDrawings uses by
		/// default.
		/// </summary>
		private static string m_DrawingTblFields = "";
		/// <summary>
		/// Comma list of alcPMDrawings columns minus DRNGDoc, matched case-insensitively, so a
		/// default drawings load leaves that column out. It is loaded without a transaction on
		/// first use.
		/// </summary>
		private string DrawingTblFields
		{
			get
			{
				if (m_DrawingTblFields == "")
				{
					DataTable dt = Datastore.CreateAndLoadDatatable("temp",
														 string.Format("select * from alcPMDrawings Where DRNGProjGID = {0}", GuidToStr(System.Guid.Empty)));
					foreach (DataColumn col in dt.Columns)
						if (String.Compare(col.ColumnName, "DRNGDoc", true) != 0)
							m_DrawingTblFields += (m_DrawingTblFields == "" ? "" : ",") + col.ColumnName;
				}
				return m_DrawingTblFields;
			}
		}
		#region Messages init

		/// <summary>
		/// Builds the shared table catalogue, sets Module and fills m_Methods. m_Methods is the
		/// dispatch table through which callers reach the Load, Save and Prep handlers below.
		/// </summary>
		public ProjectsService(DatastoreSpec dsSpec)
			: base(dsSpec)
		{
			BuildDBTablesInfo();
			Module = "00";

			#region Common methods

			//WBS
			m_Methods.Add(Services.LoadTag + DataItem.diWBSMeasurementsTree, new GetData(LoadWBSMeasurementsTree));
			#endregion

			#region General project data

			// Load delegates take an operation id, a params object, and an optional transaction;
			// each handler tests the params with 'as' or reads them with ToString. Save delegates
			// also take the DataTable whose changed rows are written.
			m_Methods.Add(Services.LoadTag + DataItem.diCategories, new GetData(LoadCategories));
			m_Methods.Add(Services.SaveTag + DataItem.diCategories, new SaveData(SaveCategories));
			//Project data
			m_Methods.Add(Services.LoadTag + DataItem.diProjectData, new GetData(LoadProject));
			m_Methods.Add(Services.SaveTag + DataItem.diProjectData, new SaveData(SaveProject));
			//WBS
			m_Methods.Add(Services.LoadTag + DataItem.diWBS, new GetData(LoadWBS));
			m_Methods.Add(Services.LoadTag + DataItem.diWBSSubset, new GetData(LoadWBSSubset));
			m_Methods.Add(Services.SaveTag + DataItem.diWBS, new SaveData(SaveWBS));
			//Sheets
			m_Methods.Add(Services.LoadTag + DataItem.diSheets, new GetData(LoadSheets));
			//Drawings
			m_Methods.Add(Services.SaveTag + DataItem.diDrawings, new SaveData(SaveDrawings));
			//Folders
			m_Methods.Add(Services.SaveTag + DataItem.diFolders, new SaveData(SaveFolders));
			//Measurements
			m_Methods.Add(Services.SaveTag + DataItem.diTreesEx, new SaveData(SaveTreesEx));
			// Each measurement-related table gets its own save handler, keyed by the same DataItem
			// that its DBProjectTable entry in BuildDBTablesInfo carries.
			m_Methods.Add(Services.SaveTag + DataItem.diMsrmnts2d, new SaveData(SaveMsrmnts));
			m_Methods.Add(Services.SaveTag + DataItem.diMeasurementWPs, new SaveData(SaveMeasurementWPs));
			m_Methods.Add(Services.SaveTag + DataItem.diMeasurementInstances, new SaveData(SaveMeasurementInstances));
			m_Methods.Add(Services.SaveTag + DataItem.diMeasurementInstancesWPs, new SaveData(SaveMeasurementInstancesWPs));
			m_Methods.Add(Services.SaveTag + DataItem.diMeasurementFigureAnalysis, new SaveData(SaveMeasurementFigureAnalysis));
			m_Methods.Add(Services.SaveTag + DataItem.diMsrmntRebarElements, new SaveData(SaveMsrmntRebarElements));
			m_Methods.Add(Services.SaveTag + DataItem.diMsrmntParams, new SaveData(SaveMsrmntParams));
			m_Methods.Add(Services.SaveTag + DataItem.diMsrmntFormulae, new SaveData(SaveMsrmntFormulae));
			m_Methods.Add(Services.SaveTag + DataItem.diProjectGroups, new SaveData(SaveProjectGroups));
			m_Methods.Add(Services.SaveTag + DataItem.diProjectGroupItems, new SaveData(SaveProjectGroupItems));

			// diMsrmntsRebars shares SaveMsrmnts with diMsrmnts2d because both write
			// alcPMMeasurements; their loads differ only by the MSRMNTType filter in LoadMsrmnts.
			m_Methods.Add(Services.SaveTag + DataItem.diMsrmntsRebars, new SaveData(SaveMsrmnts));

			m_Methods.Add(Services.SaveTag + DataItem.diIfcMsrmnt, new SaveData(SaveIfcMsrmnt));
			m_Methods.Add(Services.SaveTag + DataItem.diIfcMsrmntVersions, new SaveData(SaveIfcMsrmntVersions));

			//Command sets
			m_Methods.Add(Services.ScriptTag + DataItem.diMsrmnts2d, new PrepareCommand(PrepMsrmnts));
			// Script-tag entries register PrepareCommand delegates. Each one receives a DBTable,
			// one DataRow, a numeric id and the command object built so far, and returns that
			// object with the row's commands added.
			m_Methods.Add(Services.ScriptTag + DataItem.diMeasurementWPs, new PrepareCommand(PrepMsrmntWPs));
			m_Methods.Add(Services.ScriptTag + DataItem.diMeasurementInstances, new PrepareCommand(PrepMsrmntInstances));
			m_Methods.Add(Services.ScriptTag + DataItem.diMeasurementInstancesWPs, new PrepareCommand(PrepMsrmntInstancesWPs));
			m_Methods.Add(Services.ScriptTag + DataItem.diMeasurementFigureAnalysis, new PrepareCommand(PrepMsrmntFigureAnalysis));
			m_Methods.Add(Services.ScriptTag + DataItem.diMsrmntRebarElements, new PrepareCommand(PrepMsrmntRebarElements));
			m_Methods.Add(Services.ScriptTag + DataItem.diMsrmntParams, new PrepareCommand(PrepMsrmntParams));
			m_Methods.Add(Services.ScriptTag + DataItem.diMsrmntFormulae, new PrepareCommand(PrepMsrmntFormulae));
			m_Methods.Add(Services.ScriptTag + DataItem.diTreesEx, new PrepareCommand(PrepTreeEx));
			#endregion

			#region For exported projects

			// Load handlers for the measurement tables and their related trees, sheets, groups and
			// IFC data; each builds its SQL from the current ProjGID.
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmnts2d, new GetData(LoadMsrmnts2d));
			m_Methods.Add(Services.LoadTag + DataItem.diMeasurementWPs, new GetData(LoadMeasurementWPs));
			m_Methods.Add(Services.LoadTag + DataItem.diMeasurementInstances, new GetData(LoadMeasurementInstances));
			m_Methods.Add(Services.LoadTag + DataItem.diMeasurementInstancesWPs, new GetData(LoadMeasurementInstancesWPs));
			m_Methods.Add(Services.LoadTag + DataItem.diMeasurementFigureAnalysis, new GetData(LoadMeasurementFigureAnalysis));
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmntRebarElements, new GetData(LoadMsrmntRebarElements));
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmntRebarElmntsWBS, new GetData(LoadRebarElmntsWBS));
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmntParams, new GetData(LoadMsrmntParams));
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmntFormulae, new GetData(LoadMsrmntFormulae));
			m_Methods.Add(Services.LoadTag + DataItem.diWPMeasurements, new GetData(LoadWPMeasurements));
			m_Methods.Add(Services.LoadTag + DataItem.diDrawings, new GetData(LoadDrawings));
			m_Methods.Add(Services.LoadTag + DataItem.diFolders, new GetData(LoadFolders));
			m_Methods.Add(Services.LoadTag + DataItem.diTreesEx, new GetData(LoadTreesEx));
			m_Methods.Add(Services.LoadTag + DataItem.diWBSMsrmntValues, new GetData(LoadWBSMsrmntValues));
			m_Methods.Add(Services.LoadTag + DataItem.diMsrmnt2dWBS, new GetData(LoadMsrmnt2dWBS));
			m_Methods.Add(Services.LoadTag + DataItem.diProjectGroups, new GetData(LoadProjectGroups));
			m_Methods.Add(Services.LoadTag + DataItem.diProjectGroupItems, new GetData(LoadProjectGroupItems));
			m_Methods.Add(Services.LoadTag + DataItem.diWBSRebars, new GetData(LoadWBSRebars));

			m_Methods.Add(Services.LoadTag + DataItem.diMsrmntsRebars, new GetData(LoadMsrmntsRebars));

			m_Methods.Add(Services.LoadTag + DataItem.diIfcMsrmnts, new GetData(LoadIfcMsrmnts));
			m_Methods.Add(Services.LoadTag + DataItem.diIfcMsrmnt, new GetData(LoadIfcMsrmnt));
			m_Methods.Add(Services.LoadTag + DataItem.diIfcMsrmntVersions, new GetData(LoadIfcMsrmntVersions));
			#endregion
		}

		#endregion

		/// <summary>
		/// The base value is illegal, which DBCreated rejects, so a service that creates databases
		/// has to override it.
		/// </summary>
		protected virtual ApplicationMode AppMode
		{
			get { return ApplicationMode.illegal; }
		}

		#region Data update

		/// <summary>
		/// Fills DBProjectInfo only while it is still null. The table list, the relations and
		/// AppendDBProjectInfo's additions therefore come from the first instance constructed in
		/// the process and are reused by every later one.
		/// </summary>
		protected override void BuildDBTablesInfo()
		{
			if (DBProjectInfo != null)
				return;
			DBProjectInfo = new DBInfo();
			DBProjectInfo.DBTables = new List<Object>();

			//table info
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMDrawings, ProjIdField = "DRNGProjGID", DtItem = DataItem.diDrawings, IdField = "DRNGGID", KeyFields = "DRNGProjGID,DRNGGID" });
			// ProjIdField scopes rows to a project, IdField is the row's own id, and MsrmntIdField
			// links child rows to a measurement. KeyFields is the key list that SaveProjectTables
			// passes to GetCommands. DeleteSheet, LoadProjectTables and SaveProjectTables read
			// these entries, and the list order is the order in which tables are loaded and saved.
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMFolders, ProjIdField = "FldrProjId", DtItem = DataItem.diFolders, IdField = "FldrId", KeyFields = "FldrProjId,FldrId" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurementCategs, ProjIdField = "MCProjGID", DtItem = DataItem.diCategories, IdField = "MCGID", KeyFields = "MCProjGID,MCGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurementFigureAnalysis, ProjIdField = "MFAProjGID", MsrmntIdField = "MFAMeasurementGID", DtItem = DataItem.diMeasurementFigureAnalysis, KeyFields = "MFAProjGID,MFAMeasurementGID,MFADrawingHandle,MFAFigureId" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurementInstances, ProjIdField = "MIProjGID", MsrmntIdField = "MIMeasurementGID", DtItem = DataItem.diMeasurementInstances, KeyFields = "MIProjGID,MIMeasurementGID,MIId" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurementInstancesWPs, ProjIdField = "ProjGID", MsrmntIdField = "MSRMNTGID", DtItem = DataItem.diMeasurementInstancesWPs, KeyFields = "ProjGID,MSRMNTGID,InstanceId,WPGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurements, ProjIdField = "MSRMNTProjGID", MsrmntIdField = "MSRMNTGID", DtItem = DataItem.diMsrmnts2d, IdField = "MSRMNTGID", KeyFields = "MSRMNTProjGID,MSRMNTGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMeasurementWPs, ProjIdField = "ProjGID", MsrmntIdField = "MSRMNTGID", DtItem = DataItem.diMeasurementWPs, KeyFields = "ProjGID,MSRMNTGID,WPGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMsrmntFormulae, ProjIdField = "MFProjGID", MsrmntIdField = "MFMsrmntGID", DtItem = DataItem.diMsrmntFormulae, KeyFields = "MFProjGID,MFMsrmntGID,MFId,MFCode" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMsrmntParams, ProjIdField = "MPProjGID", MsrmntIdField = "MPMsrmntGID", DtItem = DataItem.diMsrmntParams, KeyFields = "MPProjGID,MPMsrmntGID,MPId,MPCode" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMMsrmntRebarElements, ProjIdField = "MREProjId", MsrmntIdField = "MREMsrmntId", DtItem = DataItem.diMsrmntRebarElements, KeyFields = "MREProjId,MREMsrmntId,MREId" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMProjects, ProjIdField = "ProjGID", DtItem = DataItem.diProjectData, KeyFields = "ProjGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMWP, ProjIdField = "WPProjGID", DtItem = DataItem.diWBS, KeyFields = "WPProjGID,WPGID" });
			// alcTMTrees carries DataItem.None and has no handler in m_Methods. In ordinary saves
			// RowUpdatingWBS writes it, while LoadProjectTables and SaveProjectTables copy it like
			// any other table.
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcTMTrees, ProjIdField = "ObjTreeRootGID", DtItem = DataItem.None, IdField = "ObjGID", KeyFields = "ObjTreeRootGID,ObjGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcTMTreesEx, ProjIdField = "ObjTreeRootGID", DtItem = DataItem.diTreesEx, IdField = "ObjGID", KeyFields = "ObjTreeRootGID,ObjGID" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMGroups, ProjIdField = "ProjId", DtItem = DataItem.diProjectGroups, IdField = "Id", KeyFields = "Id" });
			DBProjectInfo.DBTables.Add(new DBProjectTable { Tbl = DBTbl.alcPMGroupItems, ProjIdField = "ProjId", DtItem = DataItem.diProjectGroupItems, KeyFields = "GroupId,ItemId" });

			//table relationships
			DBProjectInfo.TableRelationships = new Dictionary<DBTbl, List<DBTablesRelation>>();
			// Relations are grouped by primary table. Each row of Fields pairs a primary column
			// with the secondary column it matches, so {"DRNGGID","ObjGID"} ties a drawing to its
			// alcTMTreesEx row. DeleteSheet walks these relations starting from alcPMDrawings.
			var lst = new List<DBTablesRelation>
						  {
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMProjects,
									  SecondaryTbl = DBTbl.alcPMMeasurementCategs,
									  Fields = new[,] { { "ProjGID", "MCProjGID" } }
								  },
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMProjects,
									  SecondaryTbl = DBTbl.alcTMTrees,
									  Fields = new[,] { { "ProjGID", "ObjTreeRootGID" } }
								  },
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMProjects,
									  SecondaryTbl = DBTbl.alcTMTreesEx,
									  Fields = new[,] { { "ProjGID", "ObjTreeRootGID" } }
								  }															  
						  };
			DBProjectInfo.TableRelationships.Add(DBTbl.alcPMProjects, lst);

			lst = new List<DBTablesRelation>
						  {
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMFolders,
									  SecondaryTbl = DBTbl.alcTMTreesEx,
									  Fields = new[,] { { "FldrProjId", "ObjTreeRootGID" }, {"FldrId","ObjGID"} }
								  }
						  };
			DBProjectInfo.TableRelationships.Add(DBTbl.alcPMFolders, lst);

			lst = new List<DBTablesRelation> {
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMDrawings,
									  SecondaryTbl = DBTbl.alcTMTreesEx,
									  Fields = new[,] { { "DRNGProjGID", "ObjTreeRootGID" }, {"DRNGGID","ObjGID"} }
								  },
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMDrawings,
									  SecondaryTbl = DBTbl.alcPMMeasurements,
									  Fields = new[,] { { "DRNGProjGID", "MSRMNTProjGID" }, {"DRNGGID","MSRMNTDRNGGID"} }
								  }															  
						  };
			DBProjectInfo.TableRelationships.Add(DBTbl.alcPMDrawings, lst);

			// Every table that hangs from a measurement is listed with the project and measurement
			// id pair it joins on. DeleteSheet deletes through these relations by MsrmntIdField,
			// or by IdField for the tree table.
			lst = new List<DBTablesRelation>
						  {
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMeasurementFigureAnalysis,
									  Fields = new[,] { { "MSRMNTProjGID", "MFAProjGID" }, { "MSRMNTGID", "MFAMeasurementGID" } }
								  },
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMeasurementInstances,
									  Fields = new[,] { { "MSRMNTProjGID", "MIProjGID" }, { "MSRMNTGID", "MIMeasurementGID" } }
								  },
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMeasurementInstancesWPs,
									  Fields = new[,] { { "MSRMNTProjGID", "ProjGID" }, { "MSRMNTGID", "MSRMNTGID" } }
								  },
								new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMeasurementWPs,
									  Fields = new[,] { { "MSRMNTProjGID", "ProjGID" }, { "MSRMNTGID", "MSRMNTGID" } }
								  },								  
								new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMsrmntFormulae,
									  Fields = new[,] { { "MSRMNTProjGID", "MFProjGID" }, { "MSRMNTGID", "MFMsrmntGID" } }
								  },
								new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMsrmntParams,
									  Fields = new[,] { { "MSRMNTProjGID", "MPProjGID" }, { "MSRMNTGID", "MPMsrmntGID" } }
								  },
								new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcPMMsrmntRebarElements,
									  Fields = new[,] { { "MSRMNTProjGID", "MREProjId" }, { "MSRMNTGID", "MREMsrmntId" } }
								  },
								new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMeasurements,
									  SecondaryTbl = DBTbl.alcTMTreesEx,
									  Fields = new[,] { { "MSRMNTProjGID", "ObjTreeRootGID" }, {"MSRMNTGID","ObjGID"} }
								  }															  
						  };
			DBProjectInfo.TableRelationships.Add(DBTbl.alcPMMeasurements, lst);

			// Rebar elements own tree rows too. DeleteSheet reads the second Fields row,
			// {"MREId","ObjGID"}, as Fields[1,0] to find the tree rows of a sheet's rebar
			// elements.
			lst = new List<DBTablesRelation>
						  {
							  new DBTablesRelation
								  {
									  PrimaryTbl = DBTbl.alcPMMsrmntRebarElements,
									  SecondaryTbl = DBTbl.alcTMTreesEx,
									  Fields = new[,] { { "MREProjId", "ObjTreeRootGID" }, { "MREId", "ObjGID" } }
								  }
						  };
			DBProjectInfo.TableRelationships.Add(DBTbl.alcPMMsrmntRebarElements, lst);

			// Subclass hook for extra tables and relations; because of the null check above, it
			// runs once per process.
			AppendDBProjectInfo();
		}

		/// <summary>
		/// Stamps a freshly created database. It refuses an illegal AppMode, creates alcDBStatusEx,
		/// and records the last entry of DBVersions as the current version, so DBUpdate finds
		/// nothing older to apply. It then stores ServiceId with CurVersionId. DBVersions must
		/// already be set, since its last element is read.
		/// </summary>
		protected virtual void DBCreated(Datastore dstr)
		{
			if (AppMode == ApplicationMode.illegal)
				ilLIB.ThrowExceptionSNH("Application mode is illegal");
			CreatealcDBStatusEx();
			// DBApp stores the numeric ApplicationMode, and m_DBGID is written as DBGID.
			dstr.ExecScript(string.Format("Insert Into alcDBStatus (DBGID,DBVersion,DBCreated,DBLogVersion,DBApp) VALUES ('{0}','{1}',GETDATE(),{2},{3})", m_DBGID, DBVersions[DBVersions.Length - 1], GuidToStr(System.Guid.Empty), (int)AppMode));
			dstr.ExecScript(string.Format("Insert Into alcDBStatusEx (ServiceId, VersionId) Values ({0}, {1})", ServiceId, CurVersionId));
			// Datastore.ClearSchemaTables is called after the inserts, as DBUpdate does after each
			// step, and then CheckDBV2 runs.
			Datastore.ClearSchemaTables();
      CheckDBV2();
		}

		/// <summary>
		/// Column of alcDBStatus that holds the version text. GetDBVersion reads it and DBUpdate
		/// writes it, so an override changes both together.
		/// </summary>
		protected virtual string DBVersionFieldname
		{
			get { return "DBVersion"; }
		}

		/// <summary>
		/// Returns "" when alcDBStatus does not exist; "" sorts before any non-empty version
		/// string, so DBUpdate applies every step. Otherwise it reads the version column of the
		/// first row, so the table must hold at least one row.
		/// </summary>
		private string GetDBVersion()
		{
			if (!Datastore.TableExists("alcDBStatus"))
				return "";

			DataTable st = Datastore.CreateAndLoadDatatable("ver", "Select * From alcDBStatus");
			return st.Rows[0][DBVersionFieldname].ToString();
		}

	  protected override int CurVersionId
	  {
	    // Reported as the current version id, which DBCreated also writes: 0 until
	    // SetDBUpdateInfoV2 has filled exnDBUpdateMethodsV2, and 6 afterwards.
	    get { return exnDBUpdateMethodsV2 == null ? 0 : 6; }
	  }

    /// <summary>
    /// Parallel arrays set by subclasses. DBVersions[i] is the version text reached after
    /// exnDBUpdateMethods[i] runs; a null method entry only advances the version.
    /// </summary>
    protected string[] DBVersions = null;
		protected exnDBUpdate[] exnDBUpdateMethods = null;
		/// <summary>
		/// Written as DBGID into alcDBStatus by DBCreated.
		/// </summary>
		protected string m_DBGID = "851F8926-7C05-4FF5-851A-27CDE6B54338";
		protected int m_MsrmntNoBase = 100000;
		/// <summary>
		/// Set by RowUpdatingWBS whenever it runs a tree or WBS command; that assignment only ever
		/// raises it, never lowers it.
		/// </summary>
		protected bool fRefreshWPs = false;

		/// <summary>
		/// Brings an existing database up to date. It returns false at once when DBVersions is
		/// null; otherwise it walks DBVersions in order and, for each entry newer than the stored
		/// version, runs its method, stores the entry and clears schema caches. It returns true if
		/// any step ran. Versions compare ordinally ignoring case, so the list must ascend by that
		/// comparison; e.g. stored "02" with list {"01","02","03"} runs only the "03" step.
		/// </summary>
		protected bool DBUpdate()
		{
			if (DBVersions == null)
				return false;
			//this should be called after the project dabase has been created

			bool done = false;
			string curVer = GetDBVersion();
			for (int i = 0; i < DBVersions.Length; i++)
			{
				if (String.Compare(curVer, DBVersions[i], StringComparison.OrdinalIgnoreCase) < 0)
				{
					if (exnDBUpdateMethods[i] != null)
						exnDBUpdateMethods[i]();
					// The version is stored after each step. A step that throws therefore leaves
					// the database marked at the last completed step, and a later call resumes
					// from there.
					Datastore.ExecScript(String.Format("Update alcDBStatus Set {0} = '{1}'", DBVersionFieldname, DBVersions[i]));
					Datastore.ClearSchemaTables();
					curVer = DBVersions[i];
					done = true;
				}
			}
			return done;
		}

		/// <summary>
		/// The base accepts every new project without setup. ExportProject calls this on the target
		/// service with the file name and stops when it returns false. SaveProjectTables calls it
		/// with the incoming code and title before writing alcPMProjects.
		/// </summary>
		public virtual bool SetupNewProject(Guid projGID, string fname, string code, string title, object txn)
		{
			return true;
		}

    public virtual Guid InitProject(Guid operationId, Guid projGID)
    {
      return Guid.Empty;
    }

		/// <summary>
		/// Not available in the base service; it calls ThrowExceptionSNH before returning.
		/// </summary>
		public virtual bool InitializeProjectsDatabase(Datastore dstr)
		{
            ilLIB.ThrowExceptionSNH("InitializeProjectsDatabase not implemented");
            return true;
		}
		#endregion

		#region WBS specific

		public virtual Object GetGroupParent(DataTable dt)
		{
			return null;
		}

		public virtual bool AllowMoveLeft(DataTable dt, object CurRowWPGID)
		{
			return false;
		}

		//used for merging service projects in "non standard" way
		public virtual void AddingWP(DataRow dr)
		{
		    // Stamps a WBS row being added with the current project id before it is stored.
		    dr["WPProjGID"] = ProjGID;
		}

		public virtual bool DrawingExistsInProject(string DRNGGID, string DRNGTitle)
		{
			return false;
		}
		#endregion

		#region Project info

		/// <summary>
		/// Reads the INFData text stored under infCode for projId and turns it back into a stream
		/// with ilStandardLIB.StrToStream. Returns null when no row matches. Position is reset to 0
		/// so the caller reads from the start.
		/// </summary>
		public MemoryStream LoadPMInfo(string infCode, Guid projId)
		{
			DataTable dt = Datastore.CreateAndLoadDatatable("PMInfo",
															string.Format("Select * From alcPMInfo Where (INFCode = '{0}') and (INFProjGID = '{1}')",
																		 EscapeSql(infCode), projId));
			if (dt.Rows.Count == 0)
				return null;
			var ms = ilStandardLIB.StrToStream(dt.Rows[0]["INFData"].ToString());
			ms.Position = 0;
			return ms;
		}

		/// <summary>
		/// Stores the stream's text for infCode and projId. When no row exists it inserts one with
		/// a fresh INFGID; otherwise it rewrites INFData of the first matching row. In both paths
		/// the parameterised command takes its @ values from dr, which is why dr is filled before
		/// ExecScript.
		/// </summary>
		protected void SavePMInfo(MemoryStream ms, string infCode, Guid projId)
		{
			string cmnd = string.Empty;
			DataTable dt = Datastore.CreateAndLoadDatatable("PMInfo",
															string.Format("Select * From alcPMInfo Where (INFCode = '{0}') and (INFProjGID = '{1}')",
																		 EscapeSql(infCode), projId));
			DataRow dr = null;
			if (dt.Rows.Count == 0)
			{
				dr = dt.NewRow();
				dr["INFGID"] = Guid.NewGuid().ToString();
				dr["INFCode"] = infCode;
				dr["INFProjGID"] = projId;
				dr["INFData"] = ilStandardLIB.StreamToStr(ms);
				dt.Rows.Add(dr);
				cmnd = "Insert Into alcPMInfo (INFGID,INFCode,INFProjGID,INFData) Values (@INFGID,@INFCode,@INFProjGID,@INFData)";
			}
			else
			{
				dr = dt.Rows[0];
				dr["INFData"] = ilStandardLIB.StreamToStr(ms);
				cmnd = "Update alcPMInfo set INFData = @INFData Where (INFCode = @INFCode) and (INFProjGID = @INFProjGID)";
			}
			Datastore.ExecScript(cmnd, dr, "alcPMInfo");
		}

		public virtual MemoryStream LoadTemplateParams()
		{
			return null;
		}

		public virtual void SaveTemplateParams(MemoryStream ms)
		{
		}

		#endregion

		/// <summary>
		/// Drops the m_Datastore reference; nothing is flushed here.
		/// </summary>
		public void CloseProject()
		{
			if (m_Datastore != null)
				m_Datastore = null;
		}

		/// <summary>
		/// Base project-management stubs: deletion, selection, module lookup and code checks return
		/// empty values until overridden.
		/// </summary>
		public virtual Guid DeleteProject(string openProjGID)
		{
			return Guid.Empty;
		}

		public virtual Guid SelectProject(Guid operationId, string projSpec = null)
		{
			return Guid.Empty;
		}

		public virtual string ModuleGID(string ProjGID, string mdl)
		{
			return "";
		}

		/// <summary>
		/// The base reports no clash, so AdjustProjCode keeps the incoming code unless a subclass
		/// overrides this.
		/// </summary>
		public virtual bool ProjCodeExists(Guid projGID, string projCode)
		{
			return false;
		}
    public virtual Guid ProjCodeId(string projCode)
    {
      return System.Guid.Empty;
    }

		public virtual void UpdateProjectFlags(string ProjGID, string ProjFlags)
		{
		}

		/// <summary>
		/// Owner id that the measurement, IFC and rebar queries filter on; the base value is
		/// Guid.Empty.
		/// </summary>
		public virtual Guid MSRMNTOwnerGID
		{
			get
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Cached project type; -1 means it has not been read yet.
		/// </summary>
		private int m_ProjType = -1;
		/// <summary>
		/// Writes ProjType on the current project row and updates the cache, so later reads of
		/// ProjType skip the query.
		/// </summary>
		public void SetProjType(int projType)
		{
			Datastore.ExecScript(string.Format("Update {0} Set ProjType = {1} Where ProjGID = {2}", DBTbl.alcPMProjects.ToString(), projType, GuidToStr(ProjGID)));
			m_ProjType = projType;
		}
		/// <summary>
		/// On first use, reads ProjType from alcPMProjects through LoadProject. The current project
		/// must match exactly one row, and a null value falls back to the default of 0 passed to
		/// ilLIB.o2i.
		/// </summary>
		public int ProjType
		{
			get
			{
				if (m_ProjType == -1)
				{
					DataTable dt = LoadProject(Guid.Empty, null);
					if (dt.Rows.Count != 1)
						ilLIB.ThrowExceptionSNH("ProjType not available");
					m_ProjType = ilLIB.o2i(dt.Rows[0]["ProjType"], 0);
				}
				return m_ProjType;
			}
		}


		#region Export

		public virtual void ExportMeasurements(DataTable msrmntsTable)
		{
		}

		#endregion

		/// <summary>
		/// Diagnostic call that shows msg in a message box, prefixed with "Host--&gt;".
		/// </summary>
		public virtual void Test(string msg)
		{
			MessageBox.Show("Host-->" + msg);
		}

		public virtual bool ConnectionIsValid()
		{
			return true;
		}

		/// <summary>
		/// Runs a caller-supplied select and returns the result as a table named Tablename; no
		/// project filter is added.
		/// </summary>
		public DataTable GetData(string Tablename, string SelectStatement)
		{
			var dt = Datastore.CreateAndLoadDatatable(Tablename, SelectStatement);
			return dt;
		}

		public virtual void ExecScript(string aScript)
		{
			Datastore.ExecScript(aScript);
		}

		public virtual string ReturnFlagToHost()
		{
			return "";
		}

		#region Project

		/// <summary>
		/// Current project id; it stays Guid.Empty until SetProjGID is called.
		/// </summary>
		private Guid m_projGID = Guid.Empty;
		public Guid ProjId
		{
			get { return m_projGID; }
		}

		/// <summary>
		/// String form of the current id. Most queries either quote it directly or parse it back
		/// with new Guid before formatting it through GuidToStr.
		/// </summary>
		protected string ProjGID
		{
			get { return m_projGID.ToString(); }
		}

		/// <summary>
		/// Like ProjId, but reports Guid.Empty through ThrowExceptionSNH.
		/// </summary>
		public Guid GetProjGID()
		{
			if (m_projGID == Guid.Empty)
				ilLIB.ThrowExceptionSNH("ProjGID is empty");
			return m_projGID;
		}

		/// <summary>
		/// Only m_projGID changes here; the ProjType cache keeps its value.
		/// </summary>
		public void SetProjGID(Guid projGID)
		{
			m_projGID = projGID;
		}
		public virtual Guid WBSRootGID
		{
			get
			{
				return Guid.Empty;
			}
		}

    /// <summary>
    /// The base returns null.
    /// </summary>
    public virtual DataTable LoadWBSMeasurementsTree(Guid operationId, object prms, object txn = null)
		{
			return null;
		}

    /// <summary>
    /// Loads the categories of the current project; here ProjGID is quoted directly rather than
    /// passed through GuidToStr.
    /// </summary>
    public virtual DataTable LoadCategories(Guid operationId, object prms, object txn = null)
		{
			return Datastore.CreateAndLoadDatatable(DataItem.diCategories.ToString(), string.Format("Select * From alcPMMeasurementCategs Where MCProjGID = '{0}'", ProjGID));
		}

    /// <summary>
    /// Writes changed category rows using commands built on the key MCProjGID,MCGID.
    /// </summary>
    public void SaveCategories(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMMeasurementCategs.ToString(), Datastore.GetCommands(dt, "alcPMMeasurementCategs", "MCProjGID,MCGID", "", ""), txn);
		}

    /// <summary>
    /// Returns the alcPMProjects row of the current project; operationId and prms are not used.
    /// </summary>
    public DataTable LoadProject(Guid operationId, object prms, object txn = null)
		{
			var st = Datastore.CreateAndLoadDatatable(DataItem.diProjectData.ToString(), string.Format("Select * From alcPMProjects Where ProjGID = {0}", GuidToStr(new Guid(ProjGID))));
			return st;
		}

    public void SaveProject(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMProjects.ToString(), Datastore.GetCommands(dt, "alcPMProjects", "ProjGID", "", ""), txn);
		}

    /// <summary>
    /// Loads WBS items as alcPMWP rows joined to their alcTMTrees node, so each row also carries
    /// ObjParentGID, ObjType and ObjPos. Only nodes whose ObjType contains "02" or "03" are
    /// returned. A WBSLoadParams narrows the result to one WPId.
    /// </summary>
    public virtual DataTable LoadWBS(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			var wbsPrms = prms as WBSLoadParams;
			if (wbsPrms != null)
				filter = string.Format(" and (WPGID = {0}) ", GuidToStr(wbsPrms.WPId));

			// CharIndex matches the codes anywhere in ObjType; e.g. "0002" and "0203" both pass.
			string sel = string.Format("Select alcPMWP.*,ObjParentGID,ObjType,ObjPos From alcTMTrees Inner Join " +
										" alcPMWP On (alcTMTrees.ObjGID = alcPMWP.WPGID) and (alcPMWP.WPProjGID = {0}) Where (alcTMTrees.ObjTreeRootGID = {0}) and ((CharIndex('{1}', ObjType) > 0) or (CharIndex('{2}', ObjType) > 0)) {3}",
										GuidToStr(new Guid(ProjGID)), "02", "03", filter);
			return Datastore.CreateAndLoadDatatable(DataItem.diWBS.ToString(), sel);
		}

    /// <summary>
    /// Same query as LoadWBS, returned under the diWBSSubset table name.
    /// </summary>
    public virtual DataTable LoadWBSSubset(Guid operationId, object prms, object txn = null)
		{
			var dt = LoadWBS(operationId, prms);
			dt.TableName = DataItem.diWBSSubset.ToString();
			return dt;
		}

	    /// <summary>
	    /// Insert for the alcPMWP half of a WBS row. WPPrice is written inline as text from
	    /// ilLIB.d2s, and a null price becomes SQL null.
	    /// </summary>
	    protected virtual string WpInsertStatement(RowUpdatingEventArgs e)
		{
			return string.Format("Insert Into alcPMWP (WPProjGID,WPGID,WPDescr,WPUnit,WPPrice,WPCode,WPKeyEx,WPPlainText,WPUIText) Values (@WPProjGID,@WPGID,@WPDescr,@WPUnit,{0},@WPcode,@WPKeyEx,@WPPlainText,@WPUIText)",
				e.Row["WPPrice"] == DBNull.Value ? "null" : ilLIB.d2s(Convert.ToDouble(e.Row["WPPrice"])));
		}

	    /// <summary>
	    /// Update for alcPMWP, matching the row's original WPGID within the current project. Unlike
	    /// the insert, it writes a null price as 0.
	    /// </summary>
	    protected virtual string WpUpdateStatement(RowUpdatingEventArgs e)
		{
			return string.Format("Update alcPMWP Set WPDescr = @WPDescr, WPUnit = @WPUnit, WPPrice = {0}, WPCode = @WPCode, WPKeyEx = @WPKeyEx, WPPlainText = @WPPlainText ,WPUIText = @WPUIText Where (WPGID = @WPGID_OLD) and (WPProjGID = {1})",
				e.Row["WPPrice"] == DBNull.Value ? "0" : ilLIB.d2s(Convert.ToDouble(e.Row["WPPrice"])), GuidToStr(new Guid(ProjGID)));
		}

	    protected virtual string WpDeleteStatement(RowUpdatingEventArgs e)
		{
			return string.Format("Delete From alcPMWP Where (WPGID = @WPGID_OLD) and (WPProjGID = {0})", GuidToStr(new Guid(ProjGID)));
		}

		/// <summary>
		/// Row handler for SaveWBS. Each WBS row becomes an alcTMTrees node (cmd1) and an alcPMWP
		/// row (cmd2), both run on txn. Setting SkipCurrentRow at the end tells the data adapter
		/// not to run a command of its own for the row, which is why SaveWBS passes empty command
		/// texts.
		/// </summary>
		protected virtual void RowUpdatingWBS(RowUpdatingEventArgs e, object txn)
		{
			string cmd1 = "";
			string cmd2 = "";
			if (e.StatementType == StatementType.Insert)
			{
				// The node's ObjType is Module plus characters 2 and 3 of the row's ObjType; e.g.
				// Module "00" and ObjType "0103" give "0003". ObjType needs at least four
				// characters, or Substring throws.
				cmd1 = string.Format("INSERT INTO alcTMTrees (ObjGID, ObjType, ObjParentGID, ObjTreeRootGID, ObjPos, ObjTreeModificationCntr) VALUES ('{0}', '{1}', '{2}', '{3}', {4}, 1)",
								e.Row["WPGID"], Module + e.Row["ObjType"].ToString().Substring(2, 2), e.Row["ObjParentGID"], ProjGID, e.Row["ObjPos"]);
				cmd2 = WpInsertStatement(e);
			}
			else if (e.StatementType == StatementType.Delete)
			{
				// A deleted row's current values cannot be read, so the key comes from
				// DataRowVersion.Original.
				cmd1 = string.Format("Delete From alcTMTrees Where (ObjGID = '{0}') and (ObjTreeRootGID = '{1}')", e.Row["WPGID", DataRowVersion.Original], ProjGID);
				cmd2 = WpDeleteStatement(e);
			}
			else if (e.StatementType == StatementType.Update)
			{
				cmd1 = string.Format("Update alcTMTrees Set ObjParentGID = '{0}', ObjPos = {1} Where (ObjGID = '{2}') and (ObjTreeRootGID = '{3}')", e.Row["ObjParentGID"],
												e.Row["ObjPos"], e.Row["WPGID"], ProjGID);
				cmd2 = WpUpdateStatement(e);
			}

			// The tree command runs first with no row bound; the WP command then takes its @
			// parameters from e.Row.
			if (cmd1 != "")
				Datastore.ExecScript(cmd1, (DataRow)null, null, txn);

			if (cmd2 != "")
				Datastore.ExecScript(cmd2, e.Row, DBTbl.alcPMWP.ToString(), txn);
			fRefreshWPs = fRefreshWPs || cmd2 != "" || cmd1 != "";
			e.Status = UpdateStatus.SkipCurrentRow;
		}

    /// <summary>
    /// Saves WBS rows through RowUpdatingWBS, which issues every command itself. It then removes,
    /// on the same txn, measurement links whose WPGID is no longer an alcPMWP row of this project.
    /// </summary>
    public virtual void SaveWBS(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMWP.ToString(), new string[] { "", "", "" }, txn, RowUpdatingWBS);

			//delete any orphan records that may have been created previously
			Datastore.ExecScript(string.Format("Delete From alcPMMeasurementWPs Where (ProjGID = {0}) and (WPGID Not In (Select WPGID From alcPMWP Where (WPProjGID = {0})))",
											GuidToStr(new Guid(ProjGID))), (DataRow)null, "", txn);
		}

    /// <summary>
    /// Totals WBS quantities from two sources, 2D measurement links and rebar weights, as Id/Value
    /// pairs. Ids found in both get the sum; ids found in only one keep their own value. E.g. 2D
    /// {A:5, B:2} and rebar {B:3, C:4} give A:5, B:5, C:4. A null Qnt counts as 0, and rebar rows
    /// whose MREWBSId is Guid.Empty are left out.
    /// </summary>
    public virtual DataTable LoadWBSMsrmntValues(Guid operationId, object prms, object txn = null)
		{
			var dt2dWBS = LoadMsrmnt2dWBS(operationId, prms);
			var dtRebarWBS = LoadRebarElmntsWBS(operationId, null);
			var q1 = from t1 in dt2dWBS.AsEnumerable()
					 select new AIUniqueID<Guid, double>(t1.Field<Guid>("WPGID"), ilLIB.IsNull(t1.Field<object>("Qnt")) ? 0.0 : t1.Field<double>("Qnt"));
			var q2 = from t2 in dtRebarWBS.AsEnumerable()
					 where t2.Field<Guid>("MREWBSId") != Guid.Empty
					 select new AIUniqueID<Guid, double>(t2.Field<Guid>("MREWBSId"), ilLIB.IsNull(t2.Field<object>("Qnt")) ? 0.0 : t2.Field<double>("Qnt"));

			// q3 is the inner join on Id; q4 and q5 hold the ids found on one side only. Their
			// union is a full outer join.
			var q3 = from t1 in q1
					 join t2 in q2 on t1.Id equals t2.Id
					 select new AIUniqueID<Guid, double>(t1.Id, (t1.Value + t2.Value));

			var q4 = from t1 in q1
					 where !q2.Select(t2 => t2.Id).Contains(t1.Id)
					 select t1;

			var q5 = from t2 in q2
					 where !q1.Select(t1 => t1.Id).Contains(t2.Id)
					 select t2;

			// The queries are lazy, so q1 and q2 are enumerated again each time q3, q4 or q5 is
			// evaluated.
			IEnumerable<AIUniqueID<Guid, double>> q6 = q3.Union(q4).Union(q5);


			var dt = q6.ToDataTable( DataItem.diWBSMsrmntValues.ToString());
            // When ToDataTable yields null, an empty table with Id and Value columns is returned,
            // so callers get the same shape either way.
            if (dt == null)
            {
                dt = new DataTable(DataItem.diWBSMsrmntValues.ToString());
                dt.Columns.Add("Id", typeof(Guid));
                dt.Columns.Add("Value", typeof(double));
            }
            return dt;
		}

		/// <summary>
		/// Builds the sheet select for a project: alcPMDrawings rows joined to the alcPMDrawings
		/// row named by their DRNGDrawingGID, returning sheet id, title, support path, parent id
		/// and operation mode. Without drawingGID it lists every row whose DRNGDrawingGID differs
		/// from Guid.Empty; otherwise it lists only the sheets of that drawing.
		/// </summary>
		private string Sheets(string projGID, string drawingGID)
		{
			string sel = string.Format("Select sheets.DRNGGID as SheetGID, sheets.DRNGTitle as SheetTitle, sheets.DRNGSupportPath, sheets.DRNGDrawingGID as DrawingGID, sheets.DRNGOperationMode " +
				"From alcPMDrawings as sheets Inner Join alcPMDrawings as drawings On (drawings.DRNGGID = sheets.DRNGDrawingGID) and (sheets.DRNGProjGID = drawings.DRNGProjGID) " +
				"Where (sheets.DRNGProjGID = {0}) and ", GuidToStr(new Guid(projGID)));
			if (string.IsNullOrEmpty(drawingGID))
				sel += string.Format(" (sheets.DRNGDrawingGID <> {0}) ", GuidToStr(System.Guid.Empty));
			else
			{
				Guid drawingId;
				// The id may arrive padded or wrapped in single quotes; both are stripped before
				// parsing. Text that is not a Guid raises ArgumentException instead of reaching
				// the SQL.
				if (!Guid.TryParse(drawingGID.Trim().Trim('\''), out drawingId))
					throw new ArgumentException("Invalid drawing id", "drawingGID");
				sel += string.Format(" (sheets.DRNGDrawingGID = {0}) ", GuidToStr(drawingId));
			}
			return sel;
		}

    /// <summary>
    /// prms, when given, is read with ToString as the drawing id for Sheets.
    /// </summary>
    public virtual DataTable LoadSheets(Guid operationId, object prms, object txn = null)
		{
			var sel = Sheets(ProjGID, prms == null ? "" : prms.ToString());
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diSheets.ToString(), sel);
			return dt;
		}

    /// <summary>
    /// Writes alcPMMeasurements rows without MSRMNTId and without the alcTMTreesEx columns.
    /// RowUpdatingTreeEx writes those tree columns as the measurement's node before the adapter's
    /// own command runs.
    /// </summary>
    public virtual void SaveMsrmnts(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMMeasurements.ToString(), Datastore.GetCommands(dt, "alcPMMeasurements", "MSRMNTProjGID,MSRMNTGID", "ExcludeFields=MSRMNTId," + TMTreesExTableFields(txn), ""), txn, RowUpdatingTreeEx);
		}

		/// <summary>
		/// Shared body of LoadMsrmnts2d and LoadMsrmntsRebars. It returns measurements of the
		/// current project and MSRMNTOwnerGID joined to their tree rows, narrowed by
		/// MsrmntsLoadParams. Without params every measurement type is returned; with params and no
		/// explicit MsrmntType, the type set follows di.
		/// </summary>
		private DataTable LoadMsrmnts(DataItem di, object prms, object txn = null)
		{
			var dPrms = prms as MsrmntsLoadParams;
			var sel = string.Format("Select {0} From alcPMMeasurements " +
				"Inner Join alcTMTreesEx on (alcTMTreesEx.ObjTreeRootGID = alcPMMeasurements.MSRMNTProjGID) and (alcTMTreesEx.ObjGID = alcPMMeasurements.MSRMNTGID) " +
				"Where (alcPMMeasurements.MSRMNTProjGID = {1}) and (alcPMMeasurements.MSRMNTOwnerGID = {2})",
				(dPrms != null && !String.IsNullOrEmpty(dPrms.FieldsToLoad)) ? dPrms.FieldsToLoad : "*", GuidToStr(new Guid(ProjGID)), GuidToStr(MSRMNTOwnerGID));
			if (dPrms != null)
			{
				// Id filters: WPId applies whenever it is set, but of LoadEmpty, MsrmntId and
				// RootMsrmntId only the first one set is used. RootMsrmntId selects the root and
				// its direct children, one tree level deep.
				if (dPrms.WPId != Guid.Empty)
					sel += string.Format(" and (MSRMNTGID in (Select MSRMNTGID From alcPMMeasurementWPs Where WPGID = {0}))", GuidToStr(dPrms.WPId));
				if (dPrms.LoadEmpty)
					sel += string.Format(" and (MSRMNTGID = {0}) ", GuidToStr(Guid.Empty));
				else if (dPrms.MsrmntId != Guid.Empty)
					sel += string.Format(" and (MSRMNTGID = {0}) ", GuidToStr(dPrms.MsrmntId));
				else if (dPrms.RootMsrmntId != Guid.Empty)
					sel += string.Format(" and (MSRMNTGID in " +
					  "(Select ObjGID From alcTMTreesEx Where (alcTMTreesEx.ObjTreeRootGID = {1}) and ((ObjGID = {0}) or (ObjParentGID = {0}))))", GuidToStr(dPrms.RootMsrmntId),
					  GuidToStr(new Guid(ProjGID)));
				// An explicit type list takes precedence over the default; e.g. {1, 4} adds
				// "MSRMNTType in (1,4)".
				if (dPrms.MsrmntType != null && dPrms.MsrmntType.Length > 0)
				{
					string s = "";
					foreach (int t in dPrms.MsrmntType)
						s += (s == "" ? "" : ",") + t.ToString();
					sel += string.Format(" and (MSRMNTType in ({0}))", s);
				}
				else
				{
					// Default type sets by data item: the five 2D kinds for diMsrmnts2d, rtRebars
					// for diMsrmntsRebars, and no type filter for any other item.
					if (di == DataItem.diMsrmnts2d)
						sel += string.Format(" and (MSRMNTType in ({0},{1},{2},{3},{4}))",
						 ((int)MSRMNT.rt2DCustom).ToString(), ((int)MSRMNT.rt2DLine).ToString(), ((int)MSRMNT.rt2DPolygon).ToString(), ((int)MSRMNT.rt2DCircle).ToString(), ((int)MSRMNT.rt2DNumerical).ToString());
					else if (di == DataItem.diMsrmntsRebars)
						sel += string.Format(" and (MSRMNTType in ({0}))", ((int)MSRMNT.rtRebars).ToString());
				}

				if (dPrms.ParentId != System.Guid.Empty)
					sel += string.Format(" and (ObjParentGID = {0})", GuidToStr(dPrms.ParentId));

				// A positive group id limits results to measurements listed in alcPMGroupItems for
				// that group of this project.
				if (dPrms.MsrmntsGroupId > 0)
				{
					var grpQry = "Select ItemId From alcPMGroupItems Inner Join alcPMGroups On (alcPMGroups.Id = alcPMGroupItems.GroupId) and (alcPMGroups.ProjId = alcPMGroupItems.ProjId) " +
						String.Format("Where alcPMGroups.ProjId = {0} and (alcPMGroups.Id = {1})", GuidToStr(new Guid(ProjGID)), dPrms.MsrmntsGroupId);
					sel += " and (MSRMNTGID In (" + grpQry + "))";
				}
			}

			var dt = Datastore.CreateAndLoadDatatable(di.ToString(), sel);
			return dt;
		}

    public virtual DataTable LoadMsrmnts2d(Guid operationId, object prms, object txn = null)
		{
			return LoadMsrmnts(DataItem.diMsrmnts2d, prms, txn);
		}

    public virtual DataTable LoadMsrmntsRebars(Guid operationId, object prms, object txn = null)
		{
			return LoadMsrmnts(DataItem.diMsrmntsRebars, prms, txn);
		}

     /// <summary>
     /// Loads IFC measurements of the current project and owner. With MsrmntsLoadParams, the
     /// ModelId row in alcPMDrawings supplies a parent DRNGDrawingGID and a DRNGVersionId. The
     /// result is then limited to measurements whose document is any row of that parent at that
     /// version or lower; e.g. a model at version 3 keeps measurements on versions 1 to 3.
     /// </summary>
     public virtual DataTable LoadIfcMsrmnts(Guid operationId, object prms, object txn = null)
    {
      var dPrms = prms as MsrmntsLoadParams;
	    var sel = string.Format("Select * From {0} ", DBTbl.alcPMIfcMsrmnts) +
              "Where (IfcMsrmntProjId = " + GuidToStr(new Guid(ProjGID)) + ") and (IfcMsrmntOwnerId = " + GuidToStr(MSRMNTOwnerGID) + ")";

	    if (dPrms != null)
	    {
        var sh = "Select DRNGDrawingGID, DRNGVersionId from alcPMDrawings Where (DRNGProjGID = " + GuidToStr(new Guid(ProjGID)) + ") and (DRNGGID = " + GuidToStr(dPrms.ModelId) + ")";
	      var st = Datastore.CreateAndLoadDatatable("temp", sh);
	      var drwId = Guid.Empty;
	      var vrsnId = 0;

          // When ModelId matches no drawing row, the filter uses Guid.Empty and version 0.
          if (st.Rows.Count > 0)
          {
              drwId = new Guid(st.Rows[0]["DRNGDrawingGID"].ToString());
              vrsnId = Convert.ToInt32(st.Rows[0]["DRNGVersionId"].ToString());
          }
	        


	      var ss = string.Format("select d1.DRNGGID from alcPMDrawings as d1 where (DRNGDrawingGID = {0}) and (DRNGVersionId <= {1})", GuidToStr(drwId), vrsnId);

	      sel += " and (IfcMsrmntDocId in (" + ss + "))";
	    }
	  
 			var dt = Datastore.CreateAndLoadDatatable(DataItem.diIfcMsrmnts.ToString(), sel);
			return dt;
    }

	  /// <summary>
	  /// Returns DRNGType of a drawing, or 0 unless exactly one row is found.
	  /// </summary>
	  public int GetDrawingType(Guid drngId)
	  {
	    var dt = LoadDrawing(drngId, "DRNGType");
	    return dt.Rows.Count == 1 ? ilLIB.ToInt(dt.Rows[0]["DRNGType"], 0) : 0;
	  }

	  /// <summary>
	  /// Loads drawings of the current project. By default it selects the alcTMTreesEx columns plus
	  /// DrawingTblFields (without DRNGDoc) through an inner join on the tree row, so a drawing
	  /// without a tree row is not returned.
	  /// </summary>
	  public DataTable LoadDrawings(Guid operationId, object prms, object txn = null)
		{
			string FieldsToGet = "alcTMTreesEx.*,";
			string JoinStatement = "Inner Join alcTMTreesEx On (alcTMTreesEx.ObjTreeRootGID = alcPMDrawings.DRNGProjGID) and (alcTMTreesEx.ObjGID = alcPMDrawings.DRNGGID) ";
			string FieldNames = DrawingTblFields;

			string FiltersToUse = "";
			var dPrms = prms as DrawingsLoadParams;
			if (dPrms != null)
			{
				// SelectAllFields switches the column list to alcPMDrawings.*, but a non-empty
				// FieldsToLoad, checked later, overrides either choice.
				if (dPrms.SelectAllFields)
					FieldNames = "alcPMDrawings.*";
				// DrngId takes precedence over LoadEmpty. OperationMode adds an in-list; e.g. {0,
				// 2} gives "DRNGOperationMode in (0,2)".
				if (dPrms.DrngId != Guid.Empty)
					FiltersToUse += string.Format(" and (alcPMDrawings.DRNGGID = {0})", GuidToStr(dPrms.DrngId));
				else if (dPrms.LoadEmpty)
					FiltersToUse += string.Format(" and (alcPMDrawings.DRNGGID = {0})", GuidToStr(System.Guid.Empty));
				if (dPrms.OperationMode != null)
				{
					string s = "";
					foreach (int t in dPrms.OperationMode)
						s += (s == "" ? "" : ",") + t.ToString();
					FiltersToUse += string.Format(" and (alcPMDrawings.DRNGOperationMode in ({0}))", s);
				}                
                if (dPrms.IfcModelId != Guid.Empty)
                    FiltersToUse += " and (DRNGDrawingGID = " + GuidToStr(dPrms.IfcModelId) + ")";
				// SkipTreeEx drops both the tree columns and the join, so only drawing columns are
				// returned.
				if (dPrms.SkipTreeEx)
				{
					FieldsToGet = "";
					JoinStatement = "";
				}
				if (!string.IsNullOrEmpty(dPrms.FieldsToLoad))
					FieldNames = dPrms.FieldsToLoad;
			}
			var selstr = "Select " + FieldsToGet + " " + FieldNames + " From alcPMDrawings " + JoinStatement +
				" Where (alcPMDrawings.DRNGProjGID = " + GuidToStr(new Guid(ProjGID)) + ") " + FiltersToUse;
			return Datastore.CreateAndLoadDatatable(DBTbl.alcPMDrawings.ToString(), selstr);
		}

        /// <summary>
        /// Saves drawing rows with the alcTMTreesEx columns excluded, because RowUpdatingTreeEx
        /// writes the tree node. DrawingsSaveParams can name more columns to exclude or, when it
        /// excludes none, supply an include list; ExcludeFields takes precedence.
        /// </summary>
        public void SaveDrawings(Guid operationId, DataTable dt, object prms, object txn)
		{
			string extractFields = TMTreesExTableFields(txn);
			string includeFields = "";
			var dPrms = prms as DrawingsSaveParams;
			if (dPrms != null)
			{
				if (!string.IsNullOrEmpty(dPrms.ExcludeFields))
					extractFields += "," + dPrms.ExcludeFields;
				else if (!string.IsNullOrEmpty(dPrms.IncludeFields))
					includeFields = dPrms.IncludeFields;
			}

			// Option string read by GetCommands; e.g. tree columns a,b plus an excluded X give
			// "ExcludeFields=a,b,X;IncludeFields=".
			string prm = "ExcludeFields=" + extractFields + ";IncludeFields=" + includeFields;
			Datastore.UpdateDB(dt, DBTbl.alcPMDrawings.ToString(), Datastore.GetCommands(dt, "alcPMDrawings", "DRNGProjGID,DRNGGID", prm, ""), txn, RowUpdatingTreeEx);
		}

		/// <summary>
		/// Returns every alcPMDrawings row whose DRNGDrawingGID is Guid.Empty, across all projects
		/// and with all columns.
		/// </summary>
		public DataTable LoadAllDrawings()
		{
			var dt = Datastore.CreateAndLoadDatatable("Drawings",
													 string.Format("Select * From alcPMDrawings Where (DRNGDrawingGID = {0})",
																  GuidToStr(System.Guid.Empty)));
			return dt;
		}

        /// <summary>
        /// Returns folders of the current project joined to their tree rows. A DrawingsLoadParams
        /// with FolderId narrows the result to one folder; any other prms type is ignored.
        /// </summary>
        public DataTable LoadFolders(Guid operationId, object prms, object txn = null)
		{
			string WhereFilter = string.Format("Select alcTMTreesEx.*, alcPMFolders.* From alcPMFolders " +
				"Inner Join alcTMTreesEx On (alcTMTreesEx.ObjTreeRootGID = alcPMFolders.FldrProjId) and (alcTMTreesEx.ObjGID = alcPMFolders.FldrId) " +
				"Where (alcPMFolders.FldrProjId = {0})", GuidToStr(new Guid(ProjGID)));
			var dPrms = prms as DrawingsLoadParams;
			if (dPrms != null)
				if (dPrms.FolderId != System.Guid.Empty)
					WhereFilter += string.Format(" and (FldrId = {0})", GuidToStr(dPrms.FolderId));
			var dt = Datastore.CreateAndLoadDatatable("Folders", WhereFilter, txn);
			return dt;
		}

        /// <summary>
        /// Saves folder columns only; RowUpdatingTreeEx writes each folder's tree node on the same
        /// txn.
        /// </summary>
        public void SaveFolders(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMFolders.ToString(), Datastore.GetCommands(dt, "alcPMFolders", "FldrProjId,FldrId", "ExcludeFields=" + TMTreesExTableFields(txn), ""),
										txn, RowUpdatingTreeEx);
		}

		/// <summary>
		/// Creates the project's first folder when it has none; it returns without change if any
		/// folder exists. The folder is named after ProjTitle, or ProjCode when the title is null
		/// or empty, and placed under the project id at position 1. SaveFolders writes the folder
		/// and tree rows together. The project row must exist, since Rows[0] is read.
		/// </summary>
		public void AddFirstFolder(object txn)
		{
			DataTable dt = Datastore.CreateAndLoadDatatable("folders",
													string.Format("Select * From alcPMFolders Where FldrProjId = {0}", GuidToStr(new Guid(ProjGID))), txn);
			if (dt.Rows.Count > 0)
				return;
			DataTable dtp = Datastore.CreateAndLoadDatatable("proj",
													 string.Format("Select * From alcPMProjects Where ProjGID = {0}", GuidToStr(new Guid(ProjGID))), txn);
			string dName = dtp.Rows[0]["ProjTitle"] == DBNull.Value ? "" : dtp.Rows[0]["ProjTitle"].ToString();
			if (string.IsNullOrEmpty(dName))
				dName = dtp.Rows[0]["ProjCode"].ToString();
			// Loaded only to get a table with the joined folder and tree columns for the new row.
			// Guid.Empty as prms is not a DrawingsLoadParams, so no folder filter is added.
			DataTable dtFld = LoadFolders(System.Guid.Empty, System.Guid.Empty, txn);
			DataRow dr = dtFld.NewRow();
			Guid fldGid = Guid.NewGuid();
			dr["ObjTreeRootGID"] = ProjGID;
			dr["ObjGID"] = fldGid;
			dr["ObjType"] = CommonInfo.TreeFldrType;
			dr["ObjTreeModificationCntr"] = 1;
			dr["ObjParentGID"] = ProjGID;
			dr["ObjPos"] = 1;
			dr["FldrProjId"] = ProjGID;
			dr["FldrId"] = fldGid;
			dr["FldrDescr"] = dName;
			dtFld.Rows.Add(dr);
			SaveFolders(Guid.Empty, dtFld, null, txn);
		}

		/// <summary>
		/// Deletes a folder, and through RowUpdatingTreeEx its tree row, only when exactly one row
		/// matches; it runs without a transaction.
		/// </summary>
		public void DeleteFolder(Guid folderId)
		{
			DataTable dt = LoadFolders(System.Guid.Empty, new DrawingsLoadParams { FolderId = folderId });
			if (dt.Rows.Count == 1)
			{
				dt.Rows[0].Delete();
				SaveFolders(Guid.Empty, dt, null, null);
			}
		}

        /// <summary>
        /// Returns tree rows of the current project, optionally only the children of ParentId.
        /// TreesLoadParams is required; a missing one is reported through ThrowExceptionSNH.
        /// </summary>
        public DataTable LoadTreesEx(Guid operationId, object prms, object txn = null)
		{
			var tPrms = prms as TreesLoadParams;
			if (tPrms == null)
				ilLIB.ThrowExceptionSNH("TreesLoadParams = null");
			string WhereFilter = string.Format("Select * From alcTMTreesEx Where (ObjTreeRootGID = {0})", GuidToStr(new Guid(ProjGID)));
			if (tPrms.ParentId != System.Guid.Empty)
				WhereFilter += string.Format(" and (ObjParentGID = {0})", GuidToStr(tPrms.ParentId));
			return Datastore.CreateAndLoadDatatable(DataItem.diTreesEx.ToString(), WhereFilter, txn);
		}

        /// <summary>
        /// Direct save of alcTMTreesEx keyed by root and object id; ObjId is excluded from the
        /// generated commands.
        /// </summary>
        public void SaveTreesEx(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcTMTreesEx.ToString(), Datastore.GetCommands(dt, "alcTMTreesEx", "ObjTreeRootGID,ObjGID", "ExcludeFields=ObjId", ""), txn);
		}

        /// <summary>
        /// Loads measurement-to-WP links of the current project. WBSMsrmntsLoadParams can restrict
        /// the result to one measurement (LoadEmpty takes precedence over MsrmntId) or to
        /// measurement types, or add measurement columns. Types and extra columns need the
        /// alcPMMeasurements join, which is added only in those cases.
        /// </summary>
        public virtual DataTable LoadMeasurementWPs(Guid operationId, object prms, object txn = null)
		{
			string filter = string.Empty;
			string table = string.Empty;
			string fields = "alcPMMeasurementWPs.*";

			var wbsMsrmntPrms = prms as WBSMsrmntsLoadParams;
			if (wbsMsrmntPrms != null)
			{
				var join = " Inner Join alcPMMeasurements On (alcPMMeasurements.MSRMNTGID = alcPMMeasurementWPs.MSRMNTGID) and (alcPMMeasurementWPs.ProjGID = alcPMMeasurements.MSRMNTProjGID) ";
				if (wbsMsrmntPrms.LoadEmpty)
					filter = string.Format(" and (alcPMMeasurementWPs.MSRMNTGID = {0}) ", GuidToStr(Guid.Empty));
				else if (wbsMsrmntPrms.MsrmntId != System.Guid.Empty)
					filter = string.Format(" and (alcPMMeasurementWPs.MSRMNTGID = {0})", GuidToStr(wbsMsrmntPrms.MsrmntId));
				if (!string.IsNullOrEmpty(wbsMsrmntPrms.MsrmntTypes))
				{
					// Each type is parsed as an invariant integer and written back, so " 1, 3"
					// becomes "1,3". A non-numeric entry throws FormatException before any SQL
					// runs.
					var msrmntTypes = string.Join(",", wbsMsrmntPrms.MsrmntTypes.Split(',')
						.Select(t => int.Parse(t.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
					filter += " and (MSRMNTType in (" + msrmntTypes + "))";
					table = join;
				}
				if (!string.IsNullOrEmpty(wbsMsrmntPrms.MsrmntFields))
				{
					// MsrmntFields is appended verbatim to the select list.
					fields += ", " + wbsMsrmntPrms.MsrmntFields;
					table = join;
				}
			}

			string sel = "Select " + fields + " From alcPMMeasurementWPs " + table + " Where (ProjGID = " + GuidToStr(new Guid(ProjGID)) + ") " + filter;
			return Datastore.CreateAndLoadDatatable(DataItem.diMeasurementWPs.ToString(), sel, txn);
		}

        /// <summary>
        /// prms must be the text of a WP Guid; the links of that WP in the current project are
        /// returned. A non-Guid value throws in the Guid constructor.
        /// </summary>
        public virtual DataTable LoadWPMeasurements(Guid operationId, object prms, object txn = null)
		{
			string sel = string.Format("Select * From alcPMMeasurementWPs Where (WPGID = '{0}') and (ProjGID = '{1}')", new Guid(prms.ToString()), ProjGID);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diWPMeasurements.ToString(), sel, txn);
			return dt;
		}

        public virtual void SaveMeasurementWPs(Guid operationId, DataTable dt, object prms, object txn)
		{
			Datastore.UpdateDB(dt, DBTbl.alcPMMeasurementWPs.ToString(), Datastore.GetCommands(dt, "alcPMMeasurementWPs", "PROJGID,MSRMNTGID,WPGID", "", ""), txn);
		}

		/// <summary>
		/// Subclass hook: text returned here is placed at the start of the delete script that
		/// DeleteSheet runs.
		/// </summary>
		public virtual string OnDeleteSheet(Guid sheetGID)
		{
			return "";
		}

    /// <summary>
    /// Deletes a sheet and everything that hangs from it as one script, split by GO lines and run
    /// on txn. Statements are generated from the relations reachable from alcPMDrawings in
    /// DBProjectInfo, and the sheet's own alcPMDrawings row is deleted last.
    /// </summary>
    public virtual void DeleteSheet(Guid operationId, Guid sheetGID, object prms, object txn)
		{
			var sheetId = GuidToStr(sheetGID);
			var projid = GuidToStr(new Guid(ProjGID));
			// Subquery for the sheet's measurement ids. It is embedded in each statement, not
			// evaluated here, so a statement using it only matches while those measurement rows
			// still exist. The order returned by GetBranchRelations therefore decides what gets
			// deleted.
			var msrmntIN = String.Format("(Select MSRMNTGID From alcPMMeasurements Where (MSRMNTDRNGGID = {0}) and (MSRMNTProjGID = {1}))", sheetId, projid);
			var scrpt = OnDeleteSheet(sheetGID);

			var relTables = DBProjectInfo.GetBranchRelations(DBTbl.alcPMDrawings, null);
			foreach (DBTablesRelation dbrel in relTables)
			{
				var tbl = DBProjectInfo.GetTable(dbrel.SecondaryTbl) as DBProjectTable;
				// Children of a measurement are removed by MsrmntIdField and its tree rows by
				// IdField; e.g. alcPMMeasurementWPs rows whose MSRMNTGID is in the subquery.
				if (dbrel.PrimaryTbl == DBTbl.alcPMMeasurements)
				{
					if (dbrel.SecondaryTbl == DBTbl.alcTMTreesEx)
						scrpt += "\nGO\n" +
						String.Format("Delete From {0} Where ({1} = {2}) and ({3} in {4})", tbl.TblName, tbl.ProjIdField, projid, tbl.IdField, msrmntIN) + "\n";
					else
						scrpt += "\nGO\n" +
						String.Format("Delete From {0} Where ({1} = {2}) and ({3} in {4})", tbl.TblName, tbl.ProjIdField, projid, tbl.MsrmntIdField, msrmntIN) + "\n";
				}
				else if (dbrel.PrimaryTbl == DBTbl.alcPMDrawings)
				{
					// Relations of the drawing itself: its measurements are removed by MSRMNTGID,
					// and its own tree row by the sheet id.
					if (dbrel.SecondaryTbl == DBTbl.alcPMMeasurements)
						scrpt += "\nGO\n" +
						String.Format("Delete From {0} Where ({1} = {2}) and ({3} in {4})", tbl.TblName, tbl.ProjIdField, projid, tbl.MsrmntIdField, msrmntIN) + "\n";
					else if (dbrel.SecondaryTbl == DBTbl.alcTMTreesEx)
						scrpt += "\nGO\n" +
						String.Format("Delete From {0} Where ({1} = {2}) and ({3} = {4})", tbl.TblName, tbl.ProjIdField, projid, tbl.IdField, sheetId) + "\n";
				}
				else if (dbrel.SecondaryTbl == DBTbl.alcTMTreesEx)
				{
					// tree rows of the rows that hang from the measurements (rebar elements), before those rows go
					var prmTbl = DBProjectInfo.GetTable(dbrel.PrimaryTbl) as DBProjectTable;
					// dbrel.Fields[1, 0] is the primary table's own id column from the second
					// Fields pair, MREId for rebar elements. The tree rows selected are therefore
					// those of elements whose measurement lies on the sheet.
					scrpt += "\nGO\n" +
					String.Format("Delete From {0} Where ({1} = {2}) and ({3} in (Select {4} From {5} Where ({6} = {2}) and ({7} in {8})))", tbl.TblName, tbl.ProjIdField, projid, tbl.IdField,
						dbrel.Fields[1, 0], prmTbl.TblName, prmTbl.ProjIdField, prmTbl.MsrmntIdField, msrmntIN) + "\n";
				}
			}
			// The final statement deletes the sheet row by IdField, DRNGGID.
			var tblDrawings = DBProjectInfo.GetTable(DBTbl.alcPMDrawings) as DBProjectTable;
			scrpt += "\nGO\n" +
					 String.Format("Delete From {0} Where ({1} = {2}) and ({3} = {4})", tblDrawings.TblName, tblDrawings.ProjIdField, projid, tblDrawings.IdField, sheetId) + "\n";
			Datastore.ExecMultipleScripts(scrpt, txn);
		}

    /// <summary>
    /// Loads measurement instances. prms may be a Guid, meaning one measurement, or a ';'-separated
    /// token string read with ilLIB.ReadToken. A non-empty WPGID token other than Guid.Empty
    /// selects instances of measurements linked to that WP and owned by MSRMNTOwnerGID; otherwise a
    /// non-empty MSRMNTGID token selects one measurement.
    /// </summary>
    public DataTable LoadMeasurementInstances(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			DataTable dt;
			if (ilLIB.IsGuid(prms))
				filter = string.Format(" (MIMeasurementGID = '{0}') ", new Guid(prms.ToString()));
			else if (prms != null)
			{
				string s = ilLIB.ReadToken("WPGID", prms.ToString(), ";");
				if (s != "" && s != System.Guid.Empty.ToString())
					filter = string.Format("(MIMeasurementGID in (Select alcPMMeasurementWPs.MSRMNTGID From alcPMMeasurementWPs Inner Join alcPMMeasurements " + 
						"On alcPMMeasurements.MSRMNTGID = alcPMMeasurementWPs.MSRMNTGID Where (WPGID = {0}) and (MSRMNTOwnerGID = {1})))", GuidToStr(new Guid(s)), GuidToStr(MSRMNTOwnerGID));
				else if ((s = ilLIB.ReadToken("MSRMNTGID", prms.ToString(), ";")) != "")
					filter = string.Format(" (MIMeasurementGID = {0}) ", GuidToStr(new Guid(s)));
			}

			// The project filter is added only when the MIProjGID column exists; with no filter at
			// all, the whole table is read.
			if (Datastore.ColumnExists("alcPMMeasurementInstances", "MIProjGID"))
				filter += string.Format(" {0} (MIProjGID = {1})", (filter == "") ? "" : " and ", GuidToStr(new Guid(ProjGID)));

			var sql = "Select * From alcPMMeasurementInstances" + ((filter == "") ? "" : " Where " + filter);
			dt = Datastore.CreateAndLoadDatatable(DataItem.diMeasurementInstances.ToString(), sql, txn);
			return dt;
		}

    /// <summary>
    /// Writes instance rows keyed by project, measurement and instance id.
    /// </summary>
    public void SaveMeasurementInstances(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMeasurementInstances";
		    var cmds = Datastore.GetCommands(dt, tblName, "MIProjGID,MIMeasurementGID,MIId", "", "");

            Datastore.UpdateDB(dt, tblName, cmds, txn);
		}

        /// <summary>
        /// Same prms rules as LoadMeasurementInstances, applied to alcPMMeasurementInstancesWPs;
        /// here an MSRMNTGID token equal to the Guid.Empty text is ignored.
        /// </summary>
        public virtual DataTable LoadMeasurementInstancesWPs(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			DataTable dt;
			if (ilLIB.IsGuid(prms))
				filter = string.Format(" (MSRMNTGID = {0}) ", GuidToStr(new Guid(prms.ToString())));
			else if (prms != null)
			{
				string s = ilLIB.ReadToken("WPGID", prms.ToString(), ";");
				if (s != "" && s != System.Guid.Empty.ToString())
					filter = string.Format("(MSRMNTGID in (Select alcPMMeasurementWPs.MSRMNTGID From alcPMMeasurementWPs Inner Join alcPMMeasurements " + 
						"On alcPMMeasurements.MSRMNTGID = alcPMMeasurementWPs.MSRMNTGID Where (WPGID = {0}) and (MSRMNTOwnerGID = {1})))", GuidToStr(new Guid(s)), GuidToStr(MSRMNTOwnerGID));
				else if ((s = ilLIB.ReadToken("MSRMNTGID", prms.ToString(), ";")) != "" && s != System.Guid.Empty.ToString())
					filter = string.Format(" (MSRMNTGID = {0}) ", GuidToStr(new Guid(s)));
			}

			if (Datastore.ColumnExists("alcPMMeasurementInstancesWPs", "ProjGID"))
				filter += string.Format(" {0} (ProjGID = {1})", (filter == "") ? "" : " and ", GuidToStr(new Guid(ProjGID)));

			var sql = "Select * From alcPMMeasurementInstancesWPs" + ((filter == "") ? "" : " Where " + filter);
			dt = Datastore.CreateAndLoadDatatable(DataItem.diMeasurementInstancesWPs.ToString(), sql, txn);
			return dt;
		}

    public virtual void SaveMeasurementInstancesWPs(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMeasurementInstancesWPs";
		    var cmds = Datastore.GetCommands(dt, tblName, "ProjGID,MSRMNTGID,InstanceId,WPGID", "", "");
			Datastore.UpdateDB(dt, tblName, cmds, txn);
		}

        /// <summary>
        /// Same prms rules for figure-analysis rows, except that the WPGID subquery has no owner
        /// filter and the ids and ProjGID are quoted directly.
        /// </summary>
        public DataTable LoadMeasurementFigureAnalysis(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			DataTable dt;
			if (ilLIB.IsGuid(prms))
				filter = string.Format(" (MFAMeasurementGID = '{0}') ", new Guid(prms.ToString()));
			else if (prms != null)
			{
				string s = ilLIB.ReadToken("WPGID", prms.ToString(), ";");
				if (s != "" && s != System.Guid.Empty.ToString())
					filter = string.Format("(MFAMeasurementGID in (Select MSRMNTGID From alcPMMeasurementWPs Where WPGID = '{0}'))", new Guid(s));
				else if ((s = ilLIB.ReadToken("MSRMNTGID", prms.ToString(), ";")) != "" && s != System.Guid.Empty.ToString())
					filter = string.Format(" (MFAMeasurementGID = '{0}') ", new Guid(s));
			}
			if (Datastore.ColumnExists("alcPMMeasurementFigureAnalysis", "MFAProjGID"))
				filter += string.Format(" {0} (MFAProjGID = '{1}')", (filter == "") ? "" : " and ", ProjGID);

			var sql = "Select * From alcPMMeasurementFigureAnalysis" + ((filter == "") ? "" : " Where " + filter);
			dt = Datastore.CreateAndLoadDatatable(DataItem.diMeasurementFigureAnalysis.ToString(), sql, txn);
			return dt;
		}

        public void SaveMeasurementFigureAnalysis(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMeasurementFigureAnalysis";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "MFAProjGID,MFAMeasurementGID,MFADrawingHandle,MFAFigureId", "", ""), txn);
		}

		/// <summary>
		/// Loads rebar elements joined to their tree rows and to alcPMMeasurements of the current
		/// project and owner. RebarElmntsLoadParams picks one filter, checked in this order:
		/// LoadEmpty, MsrmntId, SheetId (the element's measurement must be on that sheet), then
		/// RootMsrmntId (the root and its direct children).
		/// </summary>
		public DataTable LoadMsrmntRebarElements(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			string joinPrm = "";
			var dPrms = prms as RebarElmntsLoadParams;
			if (dPrms != null)
			{
				if (dPrms.LoadEmpty)
					filter = string.Format(" (MREMsrmntId = {0}) ", GuidToStr(Guid.Empty));
				else if (dPrms.MsrmntId != Guid.Empty)
					filter = string.Format(" (MREMsrmntId = {0}) ", GuidToStr(dPrms.MsrmntId));
				else if (dPrms.SheetId != Guid.Empty)
					joinPrm = string.Format(" and (MSRMNTDRNGGID = {0}) ", GuidToStr(dPrms.SheetId));
				else if (dPrms.RootMsrmntId != Guid.Empty)
					filter = string.Format(" (MREMsrmntId in " +
					  "(Select ObjGID From alcTMTreesEx Where (alcTMTreesEx.ObjTreeRootGID = {1}) and ((ObjGID = {0}) or (ObjParentGID = {0}))))", GuidToStr(dPrms.RootMsrmntId),
					  GuidToStr(new Guid(ProjGID)));
			}
			// The project filter is added only when MREProjId exists.
			if (Datastore.ColumnExists("alcPMMsrmntRebarElements", "MREProjId"))
				filter += string.Format(" {0} (MREProjId = {1})", (filter == "") ? "" : " and ", GuidToStr(new Guid(ProjGID)));

			// OpeningParenthesis and ClosingParenthesis wrap the first join, and joinPrm is placed
			// before the filter text.
			String sql = "Select alcPMMsrmntRebarElements.*, alcTMTreesEx.* " +
				String.Format("From {0}alcPMMsrmntRebarElements ", OpeningParenthesis) +
				String.Format("Inner Join alcTMTreesEx On (alcTMTreesEx.ObjTreeRootGID = alcPMMsrmntRebarElements.MREProjId) and (alcTMTreesEx.ObjGID = alcPMMsrmntRebarElements.MREId){0} ", ClosingParenthesis) +
				"Inner Join alcPMMeasurements On (alcPMMsrmntRebarElements.MREMsrmntId = alcPMMeasurements.MSRMNTGID) " +
				String.Format("Where (alcPMMeasurements.MSRMNTProjGID = {0}) and (alcPMMeasurements.MSRMNTOwnerGID = {1})", GuidToStr(new Guid(ProjGID)), GuidToStr(MSRMNTOwnerGID)) +
				joinPrm + ((filter == "") ? "" : " and " + filter);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diMsrmntRebarElements.ToString(), sql, txn);
			return dt;
		}

        /// <summary>
        /// Saves element columns without the tree columns; RowUpdatingTreeEx writes each element's
        /// tree node.
        /// </summary>
        public virtual void SaveMsrmntRebarElements(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMsrmntRebarElements";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "MREProjId,MREMsrmntId,MREId", "ExcludeFields=" + TMTreesExTableFields(txn), ""),
										 txn, RowUpdatingTreeEx);
		}

		/// <summary>
		/// Turns a WBSItems list into a comma list of ids formatted by GuidToStr, skipping
		/// Guid.Empty; e.g. {a, Empty, b} gives "a,b". Any other prms yields "", which callers
		/// treat as no WP filter.
		/// </summary>
		public string GetWorkItemsFilter(object prms)
		{
			string filter = "";
			var wbsPrms = prms as WBSItems;
			if (wbsPrms != null)
			{
				foreach (Guid wi in wbsPrms.WorkItems)
					if (wi != System.Guid.Empty)
						filter += (filter == "" ? "" : ",") + string.Format("{0}", GuidToStr(wi));
			}
			return filter;
		}

    /// <summary>
    /// Sums alcPMMeasurementWPs.Value per WP, as Qnt, for measurements of the current project and
    /// owner whose MSRMNTType is not above rt2DNumerical. prms can limit the result to listed WPs.
    /// </summary>
    public DataTable LoadMsrmnt2dWBS(Guid operationId, object prms, object txn = null)
		{
			string wiFilter = GetWorkItemsFilter(prms);
			if (wiFilter != "")
				wiFilter = string.Format(" and (WPGID In ({0})) ", wiFilter);
			string sql = string.Format("Select WPGID, SUM(Value) as Qnt From alcPMMeasurementWPs " +
				"Inner Join alcPMMeasurements On (alcPMMeasurements.MSRMNTGID = alcPMMeasurementWPs.MSRMNTGID) Where (ProjGID = {0}) and (alcPMMeasurements.MSRMNTOwnerGID = {1}) and (alcPMMeasurements.MSRMNTProjGID = {0}) and (alcPMMeasurements.MSRMNTType <= {2}) " +
				wiFilter + "Group By WPGID",
				GuidToStr(new Guid(ProjGID)), GuidToStr(MSRMNTOwnerGID), ((int)MSRMNT.rt2DNumerical).ToString());
			return Datastore.CreateAndLoadDatatable(DataItem.diMsrmnt2dWBS.ToString(), sql, txn);
		}

        /// <summary>
        /// Sums MREWeight per MREWBSId, as Qnt, over rebar elements of rtRebars measurements of the
        /// current project and owner. Rows whose MREWBSId is Guid.Empty are kept here and dropped
        /// later by LoadWBSMsrmntValues.
        /// </summary>
        public DataTable LoadRebarElmntsWBS(Guid operationId, object prms, object txn = null)
		{
			string wiFilter = GetWorkItemsFilter(prms);
			if (wiFilter != "")
				wiFilter = string.Format(" and (MREWBSId In ({0})) ", wiFilter);
			string sql = string.Format("Select MREWBSId, SUM(MREWeight) as Qnt From alcPMMsrmntRebarElements " +
				"Inner Join alcPMMeasurements On (alcPMMeasurements.MSRMNTGID = alcPMMsrmntRebarElements.MREMsrmntId) Where (MREProjId = {0}) and (alcPMMeasurements.MSRMNTOwnerGID = {1}) and (alcPMMeasurements.MSRMNTProjGID = {0}) and (alcPMMeasurements.MSRMNTType = {2}) " +
				wiFilter + "Group By MREWBSId",
				GuidToStr(new Guid(ProjGID)), GuidToStr(MSRMNTOwnerGID), ((int)MSRMNT.rtRebars).ToString());
			return Datastore.CreateAndLoadDatatable(DataItem.diMsrmntRebarElmntsWBS.ToString(), sql, txn);
		}

        /// <summary>
        /// Returns rebar weight per WBS id across all rebar elements of the project, with no owner
        /// or type filter.
        /// </summary>
        public DataTable LoadWBSRebars(Guid operationId, object prms, object txn = null)
		{
			string sql = "Select MREWBSId as WBSId, SUM(MREWeight) as Weight From alcPMMsrmntRebarElements where MREProjId = " + GuidToStr(new Guid(ProjGID)) +
				" Group By MREWBSId";
			return Datastore.CreateAndLoadDatatable(DataItem.diWBSRebars.ToString(), sql, txn);
		}

        /// <summary>
        /// Loads measurement parameters. A MsrmntParamsFormulaeLoadParams with MsrmntId and
        /// LoadChildren set narrows them to that measurement and its direct tree children.
        /// Otherwise it returns the project's full set, or the whole table where MPProjGID is
        /// absent.
        /// </summary>
        public DataTable LoadMsrmntParams(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			var dPrms = prms as MsrmntParamsFormulaeLoadParams;
			if (dPrms != null)
				if (dPrms.MsrmntId != Guid.Empty && dPrms.LoadChildren)
					filter = string.Format(" (MPMsrmntGID in (Select ObjGID From alcTMTreesEx Where (alcTMTreesEx.ObjTreeRootGID = {1}) and ((ObjGID = {0}) or (ObjParentGID = {0}))))",
										GuidToStr(dPrms.MsrmntId), GuidToStr(new Guid(ProjGID)));
			if (Datastore.ColumnExists("alcPMMsrmntParams", "MPProjGID"))
				filter += string.Format(" {0} (MPProjGID = '{1}')", (filter == "") ? "" : " and ", ProjGID);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diMsrmntParams.ToString(), "Select * From alcPMMsrmntParams" + ((filter == "") ? "" : " Where " + filter), txn);
			return dt;
		}

        public void SaveMsrmntParams(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMsrmntParams";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "MPProjGID,MPMsrmntGID,MPId,MPCode", "", ""), txn);
		}

        /// <summary>
        /// Formula counterpart of LoadMsrmntParams, with the same filter rules applied to
        /// alcPMMsrmntFormulae.
        /// </summary>
        public DataTable LoadMsrmntFormulae(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			var dPrms = prms as MsrmntParamsFormulaeLoadParams;
			if (dPrms != null)
				if (dPrms.MsrmntId != Guid.Empty && dPrms.LoadChildren)
					filter = string.Format(" (MFMsrmntGID in (Select ObjGID From alcTMTreesEx Where (alcTMTreesEx.ObjTreeRootGID = {1}) and ((ObjGID = {0}) or (ObjParentGID = {0}))))",
										GuidToStr(dPrms.MsrmntId), GuidToStr(new Guid(ProjGID)));
			if (Datastore.ColumnExists("alcPMMsrmntFormulae", "MFProjGID"))
				filter += string.Format(" {0} (MFProjGID = '{1}')", (filter == "") ? "" : " and ", ProjGID);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diMsrmntFormulae.ToString(), "Select * From alcPMMsrmntFormulae" + ((filter == "") ? "" : " Where " + filter), txn);
			return dt;
		}

        public void SaveMsrmntFormulae(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMMsrmntFormulae";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "MFProjGID,MFMsrmntGID,MFId,MFCode", "", ""), txn);
		}

    /// <summary>
    /// Returns groups of the current project; ProjectGroupLoadingParams narrows them to one Id.
    /// </summary>
    public DataTable LoadProjectGroups(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			var dPrms = prms as ProjectGroupLoadingParams;
			if (dPrms != null)
				filter = string.Format(" and (Id = {0})", dPrms.Id);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diProjectGroups.ToString(),
													 string.Format("Select * From alcPMGroups Where (ProjId = {0})" + filter, GuidToStr(ProjGID)), txn);
			return dt;
		}
    /// <summary>
    /// Uses the two-argument GetCommands overload with ProjId,Id as the key.
    /// </summary>
    public void SaveProjectGroups(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMGroups";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "ProjId,Id"), txn);
		}

		/// <summary>
		/// Adds a group with id max(Id)+1 for the project, starting at 1 when the project has none,
		/// and returns the table holding the new row. On any exception the whole step is retried
		/// and max(Id) is read again, so an id taken in the meantime is skipped. The fifth failure
		/// in a row is rethrown as a new Exception carrying only the message.
		/// </summary>
		public DataTable AddProjectGroup(Guid operationId, ProjectGroupAddParams prms)
		{
			int failsCnt = 0;
			while (true)
				try
				{
					var dt = Datastore.CreateAndLoadDatatable("temp", "select max(Id) From alcPMGroups Where ProjId = " + GuidToStr(ProjGID));
					DataRow r = dt.Rows[0];
					int id = r[0] == DBNull.Value ? 1 : Convert.ToInt32(r[0].ToString()) + 1;
					// Loads the groups with Id 0 to get a table of the right shape for the new
					// row.
					dt = LoadProjectGroups(operationId,
									  new ProjectGroupLoadingParams
										  {
											  Id = 0
										  });
					r = dt.NewRow();
					r["ProjId"] = ProjGID;
					r["Id"] = id;
					r["Name"] = prms.Name;
					r["GroupType"] = prms.GroupType;
					r["IsTemp"] = prms.IsTemp ? 1 : 0;
					// Stored in UTC; ClearTemporaryProjectGroups measures a group's age from it.
					r["LastUpdate"] = DateTime.UtcNow;
					dt.Rows.Add(r);
					SaveProjectGroups(operationId, dt, null, null);
					return dt;
				}
				catch (Exception e)
				{
					if (failsCnt > 3)
						throw new Exception(e.Message);
					failsCnt++;
				}
		}

        /// <summary>
        /// Returns items of the current project, optionally only those of the group Id in
        /// ProjectGroupLoadingParams.
        /// </summary>
        public DataTable LoadProjectGroupItems(Guid operationId, object prms, object txn = null)
		{
			string filter = "";
			var dPrms = prms as ProjectGroupLoadingParams;
			if (dPrms != null)
				filter = String.Format(" and (GroupId = {0})", dPrms.Id);
			var dt = Datastore.CreateAndLoadDatatable(DataItem.diProjectGroupItems.ToString(),
													 string.Format("Select * From alcPMGroupItems Where ProjId = {0}" + filter, GuidToStr(ProjGID)), txn);
			return dt;
		}

        public void SaveProjectGroupItems(Guid operationId, DataTable dt, object prms, object txn)
		{
			var tblName = "alcPMGroupItems";
			Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "GroupId,ItemId", "", ""), txn);
		}

		/// <summary>
		/// Deletes a group's items and, unless itemsOnly is set, the group row itself, as a
		/// GO-separated script with the items first.
		/// </summary>
		public void ClearProjectGroup(int groupId, bool itemsOnly)
		{
			StringBuilder cmnd = new StringBuilder();
			cmnd.AppendLine("Delete From alcPMGroupItems Where (ProjId = {0}) and (GroupId = {1})");
			if (!itemsOnly)
			{
				cmnd.AppendLine("GO");
				cmnd.AppendLine("Delete From alcPMGroups Where (ProjId = {0}) and (Id = {1})");
			}
			Datastore.ExecMultipleScripts(String.Format(cmnd.ToString(), GuidToStr(ProjGID), groupId));
		}

		/// <summary>
		/// Removes project groups of GroupType 0 whose LastUpdate is more than two whole days
		/// before today's UTC date, deleting items first. At most 100 groups are examined per call.
		/// E.g. at 00:00 today, a group updated four days ago at 10:00 is 3 days 14 hours old (Days
		/// 3) and is deleted; one updated three days ago at 10:00 (Days 2) stays.
		/// </summary>
		public void ClearTemporaryProjectGroups()
		{
			string qry = "Select Id, LastUpdate From alcPMGroups Where (ProjId = " + GuidToStr(ProjGID) + ") and (GroupType = 0)";
			DataTable dt = Datastore.CreateAndLoadDatatable("temp", qry);
			qry = "";
			int i = 0;
			foreach (DataRow r in dt.Rows)
			{
				// Age is today's UTC midnight minus LastUpdate, read back through its string form;
				// TimeSpan.Days counts whole days only.
				TimeSpan ts = DateTime.UtcNow.Date - Convert.ToDateTime(r["LastUpdate"].ToString());
				if (ts.Days > 2)
					qry = qry + (String.IsNullOrEmpty(qry) ? "" : ",") + r["Id"].ToString();
				// The counter counts examined rows, not deleted ones.
				i++;
				if (i >= 100)
					break;
			}
			if (String.IsNullOrEmpty(qry))
				return;
			StringBuilder cmnd = new StringBuilder();
			cmnd.AppendLine("Delete From alcPMGroupItems Where (ProjId = " + GuidToStr(ProjGID) + ") and (GroupId in (" + qry + "))");
			cmnd.AppendLine("GO");
			cmnd.AppendLine("Delete From alcPMGroups Where (ProjId = " + GuidToStr(ProjGID) + ") and (Id in (" + qry + "))");
			Datastore.ExecMultipleScripts(cmnd.ToString());
		}

		/// <summary>
		/// Returns measurements of the current project that are items of groupId.
		/// </summary>
		public DataTable LoadGroupMsrmnts(int groupId)
		{
			DataTable dt = Datastore.CreateAndLoadDatatable("temp", "Select alcPMMeasurements.* From alcPMMeasurements " +
				"Join alcPMGroupItems On (alcPMGroupItems.ItemId = alcPMMeasurements.MSRMNTGID) and (alcPMGroupItems.ProjId = alcPMMeasurements.MSRMNTProjGID) " +
				String.Format("Where (GroupId = {0}) and (alcPMGroupItems.ProjId = {1})", groupId, GuidToStr(ProjGID)));
			return dt;
		}

		/// <summary>
		/// Loads chosen columns of one drawing of the current project. fieldsToGet is either a
		/// column list used verbatim or a token string whose FieldsSpecId value selects a preset.
		/// rdfOriginalDocInfo yields title, properties, DRNGOriginalPath and DrngInDB, which is 1
		/// when DRNGDoc is not null and 0 otherwise, without selecting DRNGDoc itself.
		/// </summary>
		public virtual DataTable LoadDrawing(Guid drawingGID, string fieldsToGet)
		{
			var fldSpecId = ilLIB.ReadToken(DrawingReadingFieldsSpec.FieldsSpecId.ToString(), fieldsToGet, ";");
			if (fldSpecId != "")
				switch (Convert.ToInt32(fldSpecId))
				{
					case (int)DrawingReadingFieldsSpec.rdfOriginalDocInfo:
						fieldsToGet = "DRNGTitle,DRNGProperties,DRNGOriginalPath, (case when DRNGDoc is null then 0 else 1 end) as DrngInDB";
						break;
				}
			return Datastore.CreateAndLoadDatatable("Drawing", string.Format("Select {0} From alcPMDrawings Where (DRNGProjGID = {1}) and (DRNGGID = {2})", fieldsToGet, GuidToStr(new Guid(ProjGID)), GuidToStr(drawingGID)));
		}

		/// <summary>
		/// Returns rows of the current project whose DRNGDrawingGID is drawingGID, with the given
		/// columns.
		/// </summary>
		public DataTable LoadSheetsOfDrawing(Guid drawingGID, string fieldsToGet)
		{
			return Datastore.CreateAndLoadDatatable("Sheets", string.Format("Select {0} From alcPMDrawings Where (DRNGProjGID = {1}) and (DRNGDrawingGID = {2})", fieldsToGet, GuidToStr(new Guid(ProjGID)), GuidToStr(drawingGID)));
		}

		/// <summary>
		/// dtSheets lists each sheet with "sheet (drawing)" as its title; dtSheetsInDrawings lists
		/// each sheet id with its drawing's title. Any mode other than domIgnore adds a filter on
		/// the sheet's operation mode, and both queries alias the sheet rows as sheets.
		/// </summary>
		public DataTable LoadDrawingsEx(string tableName, int WhatToGet, DrawingOperationMode dom)
		{
			string selstr = "";
			switch (WhatToGet)
			{
				case (int)ReturnWhat.dtSheets:
					selstr = string.Format("Select sheets.DRNGGID as SheetGID, (sheets.DRNGTitle + ' (' + drawings.DRNGTitle + ')') as SheetTitle From alcPMDrawings as sheets " + 
						"Inner Join alcPMDrawings as drawings On ((drawings.DRNGGID = sheets.DRNGDrawingGID) and (drawings.DRNGProjGID = {1})) Where (sheets.DRNGDrawingGID <> {0})  and (sheets.DRNGProjGID = {1}) ",
						GuidToStr(System.Guid.Empty), GuidToStr(new Guid(ProjGID)));
					break;
				case (int)ReturnWhat.dtSheetsInDrawings:
					selstr = string.Format("Select sheets.DRNGGID as SheetGID, Drawings.DRNGTitle From alcPMDrawings as Drawings " +
								"Inner Join alcPMDrawings as sheets on ((Drawings.DRNGGID = sheets.DRNGDrawingGID) and (sheets.DRNGProjGID = {0})) Where (Drawings.DRNGProjGID = {0})",
								GuidToStr(new Guid(ProjGID)));
					break;
			}
			if (dom != DrawingOperationMode.domIgnore)
				selstr += string.Format(" and (sheets.DRNGOperationMode = {0})", (int)dom);
			return Datastore.CreateAndLoadDatatable(tableName, selstr);
		}

		/// <summary>
		/// True when any measurement of the project lies on a sheet whose DRNGDrawingGID is drngId.
		/// </summary>
		public bool DrawingHasMeasurements(Guid drngId)
		{
			string sel = string.Format("Select MSRMNTGID From alcPMMeasurements Where (MSRMNTProjGID = {0}) and (MSRMNTDRNGGID in (Select DRNGGID From alcPMDrawings Where (DRNGProjGID = {0}) and (DRNGDrawingGID = {1})))",
											  GuidToStr(new Guid(ProjGID)), GuidToStr(drngId));
			DataTable dt = Datastore.CreateAndLoadDatatable("temp", sel);
			return dt.Rows.Count > 0;
		}

		/// <summary>
		/// Row handler shared by the measurement, drawing, folder and rebar saves. It keeps the
		/// alcTMTreesEx node in step with the row by inserting it, deleting it or moving it (parent
		/// and position) on txn. It does nothing when the table has no ObjGID column. It ends with
		/// Continue, so the adapter still runs its own command for the domain table.
		/// </summary>
		protected void RowUpdatingTreeEx(RowUpdatingEventArgs e, object txn)
		{
			if (e.Row.Table.Columns["ObjGID"] == null)
				return;

			string cmd1 = "";
			// The insert parses ObjGID and ObjParentGID as Guid text, so a DBNull or malformed id
			// throws FormatException. The root is always the current project, whatever the row
			// holds.
			if (e.StatementType == StatementType.Insert)
				cmd1 = string.Format("INSERT INTO alcTMTreesEx (ObjGID, ObjType, ObjParentGID, ObjTreeRootGID, ObjPos, ObjTreeModificationCntr) VALUES ({0}, '{1}', {2}, {3}, {4}, 1)",
								GuidToStr(new Guid(e.Row["ObjGID"].ToString())), e.Row["ObjType"], GuidToStr(new Guid(e.Row["ObjParentGID"].ToString())), GuidToStr(new Guid(ProjGID)), e.Row["ObjPos"]);
			else if (e.StatementType == StatementType.Delete)
				cmd1 = string.Format("Delete From alcTMTreesEx Where (ObjGID = '{0}') and (ObjTreeRootGID = '{1}')", e.Row["ObjGID", DataRowVersion.Original], ProjGID);
			else if (e.StatementType == StatementType.Update)
				cmd1 = string.Format("Update alcTMTreesEx Set ObjParentGID = '{0}', ObjPos = {1} Where (ObjGID = '{2}') and (ObjTreeRootGID = '{3}')", e.Row["ObjParentGID"],
												e.Row["ObjPos"], e.Row["ObjGID"], ProjGID);
			if (cmd1 != "")
				Datastore.ExecScript(cmd1, (DataRow)null, null, txn);
			e.Status = UpdateStatus.Continue;
		}

		/// <summary>
		/// Returns the highest ObjPos among the children of parentId in the project tree, or 0 when
		/// it has none; e.g. children at 1, 2 and 5 give 5.
		/// </summary>
		public int GetMaxBranchPos(System.Guid parentId)
		{
			string sql = string.Format("Select max(ObjPos) From alcTMTreesEx Where (ObjTreeRootGID = {0}) and (ObjParentGID = {1}) Group By ObjTreeRootGID, ObjParentGID",
				GuidToStr(new Guid(ProjGID)), GuidToStr(parentId));
			var dt = Datastore.CreateAndLoadDatatable("temp", sql);
			if (dt.Rows.Count == 0)
				return 0;
			return Convert.ToInt32(dt.Rows[0][0]);
		}

		/// <summary>
		/// Writes per-WP quantities into the Qnt column of wps, making that column writable first.
		/// The default query sums non-null Value per WPGID for the project; a custom selStr must
		/// return WPGID and Qnt columns. Rows of wps are matched on column wpId and updated only
		/// when exactly one matches; WPs with no total keep their current Qnt.
		/// </summary>
		public void UpdateWBSMeasurementQnts(DataTable wps, string selStr = null, string wpId = "WPGID")
		{
			wps.Columns["Qnt"].ReadOnly = false;
			string qry = String.IsNullOrEmpty(selStr) ?
										  string.Format("Select WPGID,SUM(alcPMMeasurementWPs.Value) AS Qnt From alcPMMeasurementWPs Where ProjGID = {0} and Value Is Not Null GROUP BY WPGID", GuidToStr(new Guid(ProjGID))) :
											selStr;

			var msrmntQnts = Datastore.CreateAndLoadDatatable("wpQnts", qry);
			foreach (DataRow r in msrmntQnts.Rows)
			{
				// The WPGID value is quoted into a DataTable filter expression of the form "WPGID
				// = '<id>'".
				var rs = wps.Select(String.Format("{0} = '{1}'", wpId, r["WPGID"]));
				if (rs.Length == 1)
					rs[0]["Qnt"] = r["Qnt"];
			}
		}

		/// <summary>
		/// Returns rebar elements of all measurements on a sheet, each with its measurement's
		/// MSRMNTDescr.
		/// </summary>
		public DataTable GetSheetRebarElements(Guid sheetId)
		{
			var dt = Datastore.CreateAndLoadDatatable("RebarElmnts", string.Format("Select m.MSRMNTDescr, e.* FROM alcPMMsrmntRebarElements e " +
				"inner join alcPMMeasurements m on (m.MSRMNTGID = e.MREMsrmntId) and (m.MSRMNTProjGID = e.MREProjId) Where (m.MSRMNTProjGID = {0}) and (m.MSRMNTDRNGGID = {1})",
				GuidToStr(new Guid(ProjGID)), GuidToStr(sheetId)));
			return dt;
		}

        /// <summary>
        /// Loads one IFC measurement by MsrmntId; prms must be a MsrmntsLoadParams.
        /// </summary>
        public DataTable LoadIfcMsrmnt(Guid operationId, object prms, object txn = null)
        {
            var dPrms = prms as MsrmntsLoadParams;
            return Datastore.CreateAndLoadDatatable(DataItem.diIfcMsrmnt.ToString(), "Select * From " + DBTbl.alcPMIfcMsrmnts.ToString() +
                        " Where (IfcMsrmntProjId = " + GuidToStr(ProjGID) + ") and  (IfcMsrmntId = " + GuidToStr(dPrms.MsrmntId) + ")", txn);
        }

    /// <summary>
    /// Saves IFC measurements keyed by project and measurement id.
    /// </summary>
    public void SaveIfcMsrmnt(Guid operationId, DataTable dt, object prms, object txn)
    { 
      var tblName = DBTbl.alcPMIfcMsrmnts.ToString();
      Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "IfcMsrmntProjId,IfcMsrmntId"), txn);
    }
    
    /// <summary>
    /// Loads IFC version rows of the project. IfcModelVersionsLoadParams is required, MsrmntId
    /// takes precedence over ModelId, and with neither set every row of the project is returned.
    /// </summary>
    public DataTable LoadIfcMsrmntVersions(Guid operationId, object prms, object txn = null)
	  {
	    string filter = string.Empty;
	    var dPrms = prms as IfcModelVersionsLoadParams;

	    if (dPrms.MsrmntId != Guid.Empty)
	      filter = "and (IMVMsrmntId = " + GuidToStr(dPrms.MsrmntId) + ")";
	    else if (dPrms.ModelId != Guid.Empty)
	      filter = "and (IMVModelId = " + GuidToStr(dPrms.ModelId) + ")";

	    var qry = string.Format("Select * From {0} Where (IMVProjId = {1}) {2}", DBTbl.alcPMIfcMsrmntVersions, GuidToStr(new Guid(ProjGID)), filter);

	    return Datastore.CreateAndLoadDatatable(DataItem.diIfcMsrmntVersions.ToString(), qry, txn);
	  }

	  public void SaveIfcMsrmntVersions(Guid operationId, DataTable dt, object prms, object txn)
	  {
	    var tblName = DBTbl.alcPMIfcMsrmntVersions.ToString();
	    Datastore.UpdateDB(dt, tblName, Datastore.GetCommands(dt, tblName, "IMVProjId,IMVMsrmntId,IMVModelId"), txn);
	  }

		#endregion

		#region Recycling + Importing

		/// <summary>
		/// Appends a tree row to dtTree in Added state with ObjTreeModificationCntr set to 1;
		/// nothing is written until UpdateDB.
		/// </summary>
		private void AddTreeRow(DataTable dtTree, object objTreeRootGID, object objGID, string objType, object objParentGID, int pos)
		{
			DataRow drTree = dtTree.NewRow();
			drTree["ObjTreeRootGID"] = objTreeRootGID;
			drTree["ObjGID"] = objGID;
			drTree["ObjType"] = objType;
			drTree["ObjParentGID"] = objParentGID;
			drTree["ObjPos"] = pos;
			drTree["ObjTreeModificationCntr"] = 1;
			dtTree.Rows.Add(drTree);
		}

		/// <summary>
		/// Builds the folder tree for projects without folders. Each project gets one folder at
		/// position 1, named after ProjCode. Drawings go under the folder in title order, each
		/// drawing's sheets under it, and each sheet's measurements under the sheet, with positions
		/// counting from 1 within each parent. Folders and tree rows are inserted in one
		/// transaction, which is rolled back and the error rethrown on failure. The previous cursor
		/// is restored in every case.
		/// </summary>
		protected void BuildFoldersDrawingsMsrmntsTree(System.Guid curProjId)
		{
			object txn = null;
			var curCrsr = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				DataTable dtFld = Datastore.CreateAndLoadDatatable("folders", string.Format("Select * from alcPMFolders Where FldrProjId = {0}", GuidToStr(curProjId)));
				// If curProjId already has a folder, nothing is built.
				if (dtFld.Rows.Count > 0)
					return;
				DataTable dt = Datastore.CreateAndLoadDatatable("tree", string.Format("Select * from alcTMTreesEx Where ObjTreeRootGID = {0}", GuidToStr(System.Guid.Empty)));
				string qry = "Select ProjGID, ProjCode from alcPMProjects";
				// With curProjId equal to Guid.Empty the project query is unfiltered, so every
				// project in the store is processed.
				if (curProjId != System.Guid.Empty)
					qry += string.Format(" Where ProjGID = {0}", GuidToStr(curProjId));
				DataTable dtp = Datastore.CreateAndLoadDatatable("projects", qry);
				foreach (DataRow dr in dtp.Rows)
				{
					Object projGID = dr["ProjGID"];
					string strProjGID = GuidToStr(new Guid(projGID.ToString()));
					Object fldGid = Guid.NewGuid();
					DataRow drFld = dtFld.NewRow();
					drFld["FldrProjId"] = projGID;
					drFld["FldrId"] = fldGid;
					drFld["FldrDescr"] = dr["ProjCode"];
					dtFld.Rows.Add(drFld);
					AddTreeRow(dt, projGID, fldGid, CommonInfo.TreeFldrType, projGID, 1);
					DataTable dtDrng = Datastore.CreateAndLoadDatatable("ProjectDrawings",
																  string.Format("Select DRNGGID, DRNGTitle from alcPMDrawings Where (DRNGProjGID = {0}) and (DRNGDrawingGID = {1})", strProjGID, GuidToStr(System.Guid.Empty)));
					// A Select with an empty filter and a sort order returns the rows ordered by
					// title, which fixes their positions.
					DataRow[] drrs = dtDrng.Select("", "DRNGTitle Asc");
					int drngNo = 0;
					foreach (DataRow drng in drrs)
					{
						object drngGid = drng["DRNGGID"];
						AddTreeRow(dt, projGID, drngGid, CommonInfo.TreeDrngType, fldGid, ++drngNo);
						DataTable dtSh = Datastore.CreateAndLoadDatatable("DrawingSheets",
																	 string.Format("Select DRNGGID, DRNGOperationMode, DRNGTitle from alcPMDrawings Where (DRNGProjGID = {0}) and (DRNGDrawingGID = {1})", strProjGID, GuidToStr(new Guid(drngGid.ToString()))));
						DataRow[] shrs = dtSh.Select("", "DRNGTitle Asc");
						int shNo = 0;
						foreach (DataRow sh in shrs)
						{
							Object shGID = sh["DRNGGID"];
							var odom = Convert.ToInt32(sh["DRNGOperationMode"]);
							AddTreeRow(dt, projGID, shGID, CommonInfo.TreeMsrmntsSheetType, drngGid, ++shNo);
							DataTable dtMsrmnt = Datastore.CreateAndLoadDatatable("SheetMsrmnts",
																			 string.Format("Select MSRMNTGID, MSRMNTDescr from alcPMMeasurements Where (MSRMNTProjGID = {0}) and (MSRMNTDRNGGID = {1})", strProjGID, GuidToStr(new Guid(shGID.ToString()))));
							DataRow[] msrmnts = dtMsrmnt.Select("", "MSRMNTDescr Asc");
							int mNo = 0;
							foreach (DataRow m in msrmnts)
								AddTreeRow(dt, projGID, m["MSRMNTGID"], CommonInfo.TreeMsrmntType, shGID, ++mNo);
						}
					}
				}
				//save changes
				string cmnd1 = "Insert Into alcTMTreesEx (ObjTreeRootGID,ObjGID,ObjType,ObjParentGID,ObjPos,ObjTreeModificationCntr) Values (@ObjTreeRootGID,@ObjGID,@ObjType,@ObjParentGID,@ObjPos,@ObjTreeModificationCntr)";
				string cmnd2 = "Insert Into alcPMFolders (FldrProjId,FldrId,FldrDescr) Values (@FldrProjId,@FldrId,@FldrDescr)";
				// The transaction starts only after all rows are built, so the reads above run
				// outside it. Folders are inserted before tree rows.
				txn = Datastore.StartTransaction();
				Datastore.UpdateDB(dtFld, DBTbl.alcPMFolders.ToString(), new[] { cmnd2, "", "" }, txn);
				Datastore.UpdateDB(dt, DBTbl.alcTMTreesEx.ToString(), new[] { cmnd1, "", "" }, txn);
				Datastore.CommitTransaction(txn);
			}
			catch
			{
				if (txn != null)
					Datastore.RollbackTransaction(txn);
				throw;
			}
			finally
			{
				Cursor.Current = curCrsr;
			}
		}

		/// <summary>
		/// Rebuilds alcTMTrees from alcPMWP: a root node for the first project row, then one node
		/// per WBS item. Items whose ObjParentGID is Guid.Empty are hung under the project node.
		/// Only an insert command is given to UpdateDB.
		/// </summary>
		protected void BuildWBSTree()
		{
			DataTable dt = Datastore.CreateAndLoadDatatable("tree", string.Format("Select * from alcTMTrees Where ObjTreeRootGID = {0}", GuidToStr(System.Guid.Empty)));

			//get project data
			var dtp = Datastore.CreateAndLoadDatatable("Project", "Select * from alcPMProjects");
			// Reads Rows[0], so the store must hold at least one project; the first row returned
			// is used.
			Guid projGid = new Guid(dtp.Rows[0]["ProjGID"].ToString());
			//add root node to tree
			AddTreeRow(dt, projGid, projGid, "0001", System.Guid.Empty, 1);
			DataTable dtWbs = Datastore.CreateAndLoadDatatable("WBS", "Select * from alcPMWP");
			foreach (DataRow wi in dtWbs.Rows)
			{
				Guid parentGid = new Guid(wi["ObjParentGID"].ToString());
				if (parentGid == System.Guid.Empty)
					parentGid = projGid;
				AddTreeRow(dt, wi["WPProjGID"], wi["WPGID"], wi["ObjType"].ToString(), parentGid, Convert.ToInt32(wi["ObjPos"]));
			}
			//save tree
			string cmnd = "Insert Into alcTMTrees (ObjTreeRootGID,ObjGID,ObjType,ObjParentGID,ObjPos,ObjTreeModificationCntr) Values (@ObjTreeRootGID,@ObjGID,@ObjType,@ObjParentGID,@ObjPos,@ObjTreeModificationCntr)";
			Datastore.UpdateDB(dt, DBTbl.alcTMTrees.ToString(), new[] { cmnd, "", "" });
		}

		/// <summary>
		/// Re-keys a loaded table for another project; the old id is taken from the first row. With
		/// newProjGID set, every row's project field is replaced, tree rows whose parent was the
		/// old project id are re-parented to the new id, and in alcPMMeasurements an owner equal to
		/// the old id moves too. With Guid.Empty, only null project fields are set to Guid.Empty.
		/// setAdded marks rows Added so a later UpdateDB inserts them.
		/// </summary>
		public void AlterProjGID(DataTable dt, string projGIDField, Guid newProjGID, bool setAdded)
		{
			if (dt.Rows.Count == 0)
				return;
			Guid oldProjGID = dt.Rows[0][projGIDField] != DBNull.Value ? new Guid(dt.Rows[0][projGIDField].ToString()) : System.Guid.Empty;
			foreach (DataRow r in dt.Rows)
			{
				// DataRow.SetAdded requires an Unchanged row, as rows are right after a load.
				if (setAdded)
					r.SetAdded();
				if (newProjGID != System.Guid.Empty)
				{
					r[projGIDField] = newProjGID;
					// The measurements branch is reached only for tables without an ObjParentGID
					// column.
					if (dt.Columns["ObjParentGID"] != null)
					{
						Guid parentGID = new Guid(r["ObjParentGID"].ToString());
						if (oldProjGID.Equals(parentGID))
							r["ObjParentGID"] = newProjGID;
					}
					else if (String.Compare(dt.TableName, "alcPMMeasurements", StringComparison.OrdinalIgnoreCase) == 0)
					{
						Guid ownerGID = new Guid(r["MSRMNTOwnerGID"].ToString());
						if (oldProjGID.Equals(ownerGID))
							r["MSRMNTOwnerGID"] = newProjGID;
					}
				}
				else if (r[projGIDField] == DBNull.Value)
					r[projGIDField] = System.Guid.Empty;
			}
		}

    /// <summary>
    /// Makes projGID the current project, then loads every table in DBProjectInfo for it into one
    /// DataSet. Each table is named by TblName and passed through AlterProjGID with its rows marked
    /// Added.
    /// </summary>
    public DataSet LoadProjectTables(Guid operationId, Guid projGID, Guid newProjGID, object prms)
    {
      SetProjGID(projGID);
      var ds = new DataSet("ProjectData");
      var curs = Cursor.Current;
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        foreach (DBProjectTable tblInfo in DBProjectInfo.DBTables)
        {
          DataTable dt = Datastore.CreateAndLoadDatatable(tblInfo.TblName,
                   string.Format("Select * From {0} Where {1} = {2}", tblInfo.Tbl.ToString(), tblInfo.ProjIdField, GuidToStr(new Guid(ProjGID))));
          AlterProjGID(dt, tblInfo.ProjIdField, newProjGID, true);
          ds.Tables.Add(dt);
        }
      }
      finally
      {
        Cursor.Current = curs;
      }
      return ds;
    }
    
		public virtual void AdjustTablesForExport(Services svDestination)
		{
		}

    /// <summary>
    /// Called by SaveProjectTables for each table before writing it. Setting stored to true means
    /// the override has written the table itself, and it is skipped. The base leaves every table to
    /// SaveProjectTables.
    /// </summary>
    public virtual void HandlePrepareTable(Guid operationId, DataTable dt,  object prms, object extraPrms, object txn, ref bool stored)
		{
			stored = false;
		}

    /// <summary>
    /// Writes a DataSet built by LoadProjectTables into this store in one transaction: tables in
    /// DBProjectInfo order, then SaveProjectTablesExtra, then commit. Any exception rolls back and
    /// is rethrown. The current project becomes the ProjGID of the first alcPMProjects row, so that
    /// table must be present with a row.
    /// </summary>
    public void SaveProjectTables(Guid operationId, DataSet ds,  object prms, object extraPrms)
    {
      SetProjGID(new Guid(ds.Tables[DBTbl.alcPMProjects.ToString()].Rows[0]["ProjGID"].ToString()));
      object txn = Datastore.StartTransaction();
      var curs = Cursor.Current;
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        foreach (DBProjectTable tblInfo in DBProjectInfo.DBTables)
        {
          DataTable dt = ds.Tables[tblInfo.TblName];
          Datastore.SetColumnTextSize(dt);
          bool stored = false;
          HandlePrepareTable(operationId, dt, prms, extraPrms, txn, ref stored);
          if (stored)
            continue;
          if (String.Compare(dt.TableName, DBTbl.alcPMProjects.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
          {
            // SetupNewProject receives the code and title first. AcceptChanges followed by
            // SetModified turns the Added project row into a modified one, so the adapter issues
            // an update instead of an insert for it.
            SetupNewProject(new Guid(ProjGID), "", dt.Rows[0]["ProjCode"].ToString(), dt.Rows[0]["ProjTitle"].ToString(), txn);
            dt.AcceptChanges();
            dt.Rows[0].SetModified();
          }
          // Commands are built from the table's KeyFields in the catalogue.
          Datastore.UpdateDB(dt, dt.TableName, Datastore.GetCommands(dt, dt.TableName, tblInfo.KeyFields, "", ""), txn);
        }
        SaveProjectTablesExtra(operationId, ds, prms, extraPrms, txn);
        Datastore.CommitTransaction(txn);
      }
      catch
      {
        Datastore.RollbackTransaction(txn);
        throw;
      }
      finally
      {
        Cursor.Current = curs;
      }
    }

	  public virtual void SaveProjectTablesExtra(Guid operationId, DataSet ds, object prms, object extraPrms, object txn)
		{
		}


    /// <summary>
    /// Copies the current project into a new store whose spec has AppMode exnSQLServerCompact, with
    /// fileName passed to the target's SetupNewProject. Tables are loaded with their ids unchanged,
    /// AdjustTablesForExport may change the target, and SaveProjectTables writes the data. Returns
    /// false when loading gives null or the target setup refuses.
    /// </summary>
    public virtual bool ExportProject(Guid operationId, Guid projGID, string fileName)
		{
			// Guid.Empty keeps the source project ids; only null project fields become Guid.Empty.
			DataSet ds = LoadProjectTables(operationId, projGID, System.Guid.Empty, ExportingProject);
			if (ds == null)
				return false;
			DatastoreSpec projDss = new DatastoreSpec();
			projDss.AppMode = ApplicationMode.exnSQLServerCompact;
			var svExpProject = new Services(new ExnDataStores { Proj = projDss });
		  if (!svExpProject.ProjectsHostServices.SetupNewProject(Guid.Empty, fileName, "", "", null))
		    return false;
		  AdjustTablesForExport(svExpProject);
		  svExpProject.ProjectsHostServices.SaveProjectTables(operationId, ds, null, null);
		  return true;
		}

    public virtual bool ImportProject(Guid operationId, string projectCode, string fileName)
		{
			return false;
		}

    /// <summary>
    /// Makes the incoming project code unique. It appends _1, _2 and so on to the incoming code
    /// until ProjCodeExists reports no clash, writes the result back into the source row and
    /// returns it. E.g. with "P1" and "P1_1" both taken, the result is "P1_2"; each suffix is added
    /// to the incoming code, never stacked.
    /// </summary>
    public virtual string AdjustProjCode(Guid operationId, DataSet sourceDs)
		{
			DataTable projectTbl = sourceDs.Tables["alcPMProjects"];
			int trials = 0;
			Guid projId = new Guid(projectTbl.Rows[0]["ProjGID"].ToString());
			string projCode = projectTbl.Rows[0]["ProjCode"].ToString();
			while (ProjCodeExists(projId, projectTbl.Rows[0]["ProjCode"].ToString()))
			{
				trials++;
				projectTbl.Rows[0]["ProjCode"] = projCode + "_" + trials.ToString();
			}
			return projectTbl.Rows[0]["ProjCode"].ToString();
		}

    /// <summary>
    /// The base has no duplication; it calls ThrowExceptionNIY.
    /// </summary>
    public virtual void DuplicateProject(Guid CurrentProjectOperationId, Guid newProjectOperationId, Guid projGID, string newProjectCode, object extraPrms)
		{
			ilLIB.ThrowExceptionNIY("");
		}
		/// <summary>
		/// Measurement save hooks, empty in the base service.
		/// </summary>
		public virtual void AfterMeasurementSave(IProjectDomain projectDomain, IMeasurement msrmnt, object txn)
		{
		}

		public virtual void StartMsrmntSave(IProjectDomain projectDomain, IMeasurement msrmnt)
		{
		}

		public virtual void EndMeasurementSave(IProjectDomain projectDomain, IMeasurement msrmnt)
		{
		}
		#endregion

		#region RTInfo

		/// <summary>
		/// Loads stored-data rows for a user, project, reference id and code; code is escaped for
		/// the quoted literal.
		/// </summary>
		public virtual DataTable LoadRTInfo(Guid userId, Guid projId, Guid refId, string code)
		{
			DataTable dt = Datastore.CreateAndLoadDatatable("alcRTInfo",
													string.Format("Select * From alcRTInfo Where (RTUserGID = {0}) and (RTProjGID = {1}) and (RTRefGID = {2}) and (RTCode = '{3}')",
					GuidToStr(userId), GuidToStr(projId), GuidToStr(refId), EscapeSql(code)));
			return dt;
		}

		/// <summary>
		/// Upserts a stored-data row: it creates one when LoadRTInfo finds none, then updates the
		/// first row. RTTimeStamp gets local time, and RTData is replaced only when data is a
		/// MemoryStream. RTDataInfo keeps dataInfo only when it is non-empty and at most 4000
		/// characters; otherwise it is cleared.
		/// </summary>
		public void UpdateRTInfo(Guid userId, Guid projId, Guid refId, string code, string dataInfo, object data)
		{
			DataTable dt = LoadRTInfo(userId, projId, refId, code);
			if (dt.Rows.Count == 0)
			{
				DataRow dr = dt.NewRow();
				dr["RTUserGID"] = userId.ToString();
				// RTProjGID is set only when the column exists in this store.
				if (dt.Columns["RTProjGID"] != null)
					dr["RTProjGID"] = projId.ToString();
				dr["RTRefGID"] = refId.ToString();
				dr["RTCode"] = code;
				dr["RTDataInfo"] = string.Empty; ;
				dr["RTData"] = DBNull.Value;
				dr["RTTimeStamp"] = DateTime.Now;
				dt.Rows.Add(dr);
			}

			dt.Rows[0]["RTTimeStamp"] = DateTime.Now;
			MemoryStream ms = data as MemoryStream;
			if (ms != null)
				dt.Rows[0]["RTData"] = ms.ToArray();
			if (!string.IsNullOrEmpty(dataInfo) && dataInfo.Length <= 4000)
				dt.Rows[0]["RTDataInfo"] = dataInfo;
			else
				dt.Rows[0]["RTDataInfo"] = string.Empty; ;

			string tblName = "alcRTInfo";
			// Commands are keyed on user, project, reference and code, and the write runs without
			// a transaction.
			string[] cmnds = Datastore.GetCommands(dt, tblName, "RTUserGID,RTProjGID,RTRefGID,RTCode", "", "");
			Datastore.UpdateDB(dt, tblName, cmnds);
		}

		/// <summary>
		/// Deletes the stored-data rows matching all four keys.
		/// </summary>
		public void ClearRTInfo(Guid userId, Guid projId, Guid refId, string code)
		{
			Datastore.ExecScript(String.Format("Delete From alcRTInfo Where (RTUserGID = '{0}') and (RTProjGID = '{1}') and (RTRefGID = '{2}') and (RTCode = '{3}')",
					userId, projId, refId, EscapeSql(code)));
		}

		#endregion

		/// <summary>
		/// Not supported in the base service; it is reported through ThrowExceptionSNH.
		/// </summary>
		public virtual void UpdateWPsTable(Guid operationId)
		{
            ilLIB.ThrowExceptionSNH("Should not pass through here (UpdateWPsTable)");
		}

        public virtual DataTable DataOp(object prms)
		{
			return null;
		}

		#region Script preparation

		/// <summary>
		/// Prepares a measurement row as two commands appended to cmnd. The first is its
		/// alcTMTreesEx node, limited to the tree columns and without ObjId. The second is the
		/// alcPMMeasurements row without MSRMNTId and the tree columns. The tree command's id is id
		/// + "tr", e.g. 12tr next to 12, so the two commands for one row have distinct ids.
		/// </summary>
		public virtual Object PrepMsrmnts(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, "alcTMTreesEx", "ObjTreeRootGID,ObjGID",
														string.Format("{0}={1};{2}={3}", IncludeFields, TMTreesExTableFields(null), ExcludeFields, "ObjId"),
														id + "tr");
			cmnd = Datastore.UpdateCommand("alcTMTreesEx", dr, cmnd, updtCmnd);
			updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, string.Format("{0}=MSRMNTId,{1}", ExcludeFields, TMTreesExTableFields(null)), id.ToString());
			cmnd = Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
			return cmnd;
		}

		/// <summary>
		/// Plain tables need one command per row, keyed by tbl.KeyFields with no column filter.
		/// PrepMsrmntInstances, PrepMsrmntInstancesWPs, PrepMsrmntFigureAnalysis, PrepMsrmntParams
		/// and PrepMsrmntFormulae do the same.
		/// </summary>
		public virtual Object PrepMsrmntWPs(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		public virtual Object PrepMsrmntInstances(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		public virtual Object PrepMsrmntInstancesWPs(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		public virtual Object PrepMsrmntFigureAnalysis(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		/// <summary>
		/// Like PrepMsrmnts, for rebar elements: the tree node comes first, then the element row
		/// without the tree columns; no extra id column is excluded.
		/// </summary>
		public virtual Object PrepMsrmntRebarElements(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, "alcTMTreesEx", "ObjTreeRootGID,ObjGID",
														string.Format("{0}={1};{2}={3}", IncludeFields, TMTreesExTableFields(null), ExcludeFields, "ObjId"),
														id + "tr");
			cmnd = Datastore.UpdateCommand("alcTMTreesEx", dr, cmnd, updtCmnd);
			updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, string.Format("{0}={1}", ExcludeFields, TMTreesExTableFields(null)), id.ToString());
			cmnd = Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
			return cmnd;
		}

		public virtual Object PrepMsrmntParams(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		public virtual Object PrepMsrmntFormulae(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields, "", id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		/// <summary>
		/// Prepares tree rows directly, without ObjId.
		/// </summary>
		public virtual Object PrepTreeEx(DBTable tbl, DataRow dr, int id, object cmnd)
		{
			string updtCmnd = Datastore.GetCmnd(dr, tbl.TblName, tbl.KeyFields,
														"ExcludeFields=" + "ObjId",
														id.ToString());
			return Datastore.UpdateCommand(tbl.TblName, dr, cmnd, updtCmnd);
		}

		/// <summary>
		/// Regenerates every instance description in the store from its measurement. A single
		/// instance takes the measurement's MSRMNTDescr; several get " - 1", " - 2" and so on, in
		/// the order Select returns them. E.g. "Wall" with three instances gives "Wall - 1" to
		/// "Wall - 3". All projects are processed and saved in one UpdateDB call without a
		/// transaction.
		/// </summary>
		protected void UpdateMIDescr()
		{
			var curCrsr = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				DataTable dt = Datastore.CreateAndLoadDatatable(DataItem.diMsrmnts2d.ToString(), "Select * From alcPMMeasurements");
				DataTable dtInst = Datastore.CreateAndLoadDatatable(DataItem.diMeasurementInstances.ToString(), "Select * From alcPMMeasurementInstances");

				foreach (DataRow r in dt.Rows)
				{
					DataRow[] rs = dtInst.Select(string.Format("(MIMeasurementGID = '{0}') and (MIProjGID = '{1}')", r["MSRMNTGID"].ToString(), r["MSRMNTProjGID"].ToString()));
					for (int i = 1; i <= rs.Length; i++)
					{
						rs[i - 1]["MIDescr"] = r["MSRMNTDescr"].ToString() + (rs.Length == 1 ? "" : " - " + i.ToString());
					}
				}
				Datastore.UpdateDB(dtInst, "alcPMMeasurementInstances", Datastore.GetCommands(dtInst, "alcPMMeasurementInstances", "MIProjGID,MIMeasurementGID,MIId", "", ""));
			}
			finally
			{
				Cursor.Current = curCrsr;
			}
		}
		#endregion

		#region Project data version update

		/// <summary>
		/// The base versions of the first two steps call ThrowExceptionSNH, so a service that runs
		/// them must override both.
		/// </summary>
		protected virtual void dbUpdateV2_00_01()
		{
			ilLIB.ThrowExceptionSNH("Should be implemented in derived classes : 00_01");
		}

		protected virtual void dbUpdateV2_01_02()
		{
			ilLIB.ThrowExceptionSNH("Should be implemented in derived classes : 01_02");
		}

		/// <summary>
		/// Adds MRELengthAnalysis as a 100-character string; the step is skipped when the column
		/// exists, so it can run twice.
		/// </summary>
		protected virtual void dbUpdateV2_02_03()
		{
			string table = DBTbl.alcPMMsrmntRebarElements.ToString();
			if (Datastore.ColumnExists(table, "MRELengthAnalysis"))
				return;

			Datastore.AddColumns(new DBTableColumn
			  {
				TableName = DBTbl.alcPMMsrmntRebarElements.ToString(),
				Tp = DBTableColumnType.sdbStr,
				Name = "MRELengthAnalysis",
				Size = 100
			  });
		}

		/// <summary>
		/// Adds MRERebarSizeWeight and MRETotalLen; only the first column is checked before both
		/// are added.
		/// </summary>
		protected virtual void dbUpdateV2_03_04()
		{
			var table = DBTbl.alcPMMsrmntRebarElements.ToString();
			if (Datastore.ColumnExists(table, "MRERebarSizeWeight"))
				return;
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMsrmntRebarElements.ToString(),
				Tp = DBTableColumnType.sdbDbl,
				Name = "MRERebarSizeWeight"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMsrmntRebarElements.ToString(),
				Tp = DBTableColumnType.sdbDbl,
				Name = "MRETotalLen"
			});
		}

		/// <summary>
		/// Gives the columns added by the two previous steps defined values in every rebar row.
		/// </summary>
		protected virtual void dbUpdateV2_04_05()
		{
			var qry = "Update alcPMMsrmntRebarElements Set MRELengthAnalysis = '', MRERebarSizeWeight = 0.0, MRETotalLen = 0.0";
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Adds MRETblLibShapeId and sets it to Guid.Empty in all existing rows; the step is
		/// skipped when the column exists.
		/// </summary>
		protected virtual void dbUpdateV2_05_06()
		{
			var table = DBTbl.alcPMMsrmntRebarElements.ToString();
			if (Datastore.ColumnExists(table, "MRETblLibShapeId"))
				return;
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = table,
				Tp = DBTableColumnType.sdbGID,
				Name = "MRETblLibShapeId"
			});
			string qry = String.Format("Update alcPMMsrmntRebarElements Set MRETblLibShapeId = {0}", GuidToStr(System.Guid.Empty));
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Adds WPKeyEx, WPPlainText, WPUIText and WPKeyEx2 to alcPMWP, without existence checks.
		/// </summary>
		protected virtual void dbUpdateV2_06_07()
		{
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMWP.ToString(),
				Tp = DBTableColumnType.sdbStr,
				Name = "WPKeyEx",
				Size = 50
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMWP.ToString(),
				Tp = DBTableColumnType.sdbMemo,
				Name = "WPPlainText"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMWP.ToString(),
				Tp = DBTableColumnType.sdbMemo,
				Name = "WPUIText"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMWP.ToString(),
				Tp = DBTableColumnType.sdbStr,
				Name = "WPKeyEx2",
				Size = 50
			});
		}

		/// <summary>
		/// Drops WPKeyEx2 from the previous step and adds ProjType to projects, set to 0; the
		/// ProjType property reads this column.
		/// </summary>
		protected virtual void dbUpdateV2_07_08()
		{
			Datastore.DropColumn(DBTbl.alcPMWP.ToString(), "WPKeyEx2");
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMProjects.ToString(),
				Tp = DBTableColumnType.sdbByte,
				Name = "ProjType"
			});
			string qry = String.Format("Update {0} Set ProjType = 0", DBTbl.alcPMProjects.ToString());
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Recreates MFDescr as a 50-character string. When the column exists it is dropped first,
		/// so its old values are discarded.
		/// </summary>
		protected virtual void dbUpdateV2_08_09()
		{
		  var fld = "MFDescr";
		  var tbl = DBTbl.alcPMMsrmntFormulae.ToString();
		  if (Datastore.ColumnExists(tbl, fld))
        Datastore.DropColumn(DBTbl.alcPMMsrmntFormulae.ToString(), fld);
      Datastore.AddColumns(new DBTableColumn
			{
				TableName = tbl,
				Tp = DBTableColumnType.sdbStr,
				Name = fld,
				Size = 50
			});
		}

		/// <summary>
		/// Adds unlimited-size hyperlink columns to WPs and measurements.
		/// </summary>
		protected virtual void dbUpdateV2_09_10()
		{
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMWP.ToString(),
				Tp = DBTableColumnType.sdbStr,
				Name = "WPHyperlink",
				MaxSize = true
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbStr,
				Name = "MSRMNTHyperlink",
				MaxSize = true
			});
		}

		/// <summary>
		/// Creates alcPMGroups, with primary key (ProjId, Id) and a unique index on (ProjId, Name)
		/// so each name is used once per project. Also creates alcPMGroupItems, keyed by (ProjId,
		/// GroupId, ItemId).
		/// </summary>
		protected virtual void dbUpdateV2_10_11()
		{
			var tbl = DBTbl.alcPMGroups.ToString();
			Datastore.CreateTable(tbl,
				new DBTableColumn { Tp = DBTableColumnType.sdbGID, Name = "ProjId", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbInt, Name = "Id", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbStr, Name = "Name", Size = 50, NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbByte, Name = "GroupType", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbByte, Name = "IsTemp", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbTimestamp, Name = "LastUpdate", NotNull = true });
			Datastore.CreateIndex(new DBTableKey
			{
				TableName = tbl,
				KeyName = tbl + "_I00",
				IsPrimary = true,
				Clmns = new List<string>
										{
											"ProjId",
											"Id"
										}
			});
			Datastore.CreateIndex(new DBTableKey
			{
				TableName = tbl,
				KeyName = tbl + "_I01",
				IsUnique = true,
				Clmns = new List<string>
										{
											"ProjId",
											"Name"
										}
			});
			tbl = DBTbl.alcPMGroupItems.ToString();
			Datastore.CreateTable(tbl,
				new DBTableColumn { Tp = DBTableColumnType.sdbGID, Name = "ProjId", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbInt, Name = "GroupId", NotNull = true },
				new DBTableColumn { Tp = DBTableColumnType.sdbGID, Name = "ItemId", NotNull = true }
			  );
			Datastore.CreateIndex(new DBTableKey
			{
				TableName = tbl,
				KeyName = tbl + "_I00",
				IsPrimary = true,
				Clmns = new List<string>
										{
											"ProjId",
                      "GroupId",
											"ItemId"
										}
			});
		}

		/// <summary>
		/// Adds alpha blending and pen width with defaults 50 and 0.0; step 14_15 drops both again.
		/// </summary>
		protected virtual void dbUpdateV2_11_12()
		{
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbByte,
				Name = "MSRMNTColorAlphaBlending"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbDbl,
				Name = "MSRMNTPenWidth"
			});
			string qry = String.Format("Update {0} Set MSRMNTPenWidth = 0.0, MSRMNTColorAlphaBlending = 50", DBTbl.alcPMMeasurements.ToString());
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Adds line display columns and sets existing measurements to mode 0, transparency 70,
		/// position 3 and width 0.0.
		/// </summary>
		protected virtual void dbUpdateV2_12_13()
		{
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbByte,
				Name = "MSRMNTLineMode"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbByte,
				Name = "MSRMNTLineColorTransparency"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbByte,
				Name = "MSRMNTLinePosition"
			});
			Datastore.AddColumns(new DBTableColumn
			{
				TableName = DBTbl.alcPMMeasurements.ToString(),
				Tp = DBTableColumnType.sdbDbl,
				Name = "MSRMNTLineWidth"
			});
			string qry = String.Format("Update {0} Set MSRMNTLineMode = 0, MSRMNTLineColorTransparency = 70, MSRMNTLinePosition = 3, MSRMNTLineWidth = 0.0",
				DBTbl.alcPMMeasurements.ToString());
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Adds left and right value, length, area and volume columns to measurements and instances
		/// in one AddColumns call, then sets them to 0.0 in existing rows.
		/// </summary>
		protected virtual void dbUpdateV2_13_14()
		{
			Datastore.AddColumns(
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTValueL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTValueR"
			  },
			  new DBTableColumn
			  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTLengthL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTLengthR"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTAreaL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTAreaR"
			  },
			  new DBTableColumn
			  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MSRMNTVolumeL"
			  },
				 new DBTableColumn
				 {
					 TableName = DBTbl.alcPMMeasurements.ToString(),
					 Tp = DBTableColumnType.sdbDbl,
					 Name = "MSRMNTVolumeR"
				 },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIValueL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIValueR"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MILengthL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MILengthR"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIAreaL"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIAreaR"
			  },
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIVolumeL"
			  },
			  new DBTableColumn
			  {
				  TableName = DBTbl.alcPMMeasurementInstances.ToString(),
				  Tp = DBTableColumnType.sdbDbl,
				  Name = "MIVolumeR"
			  });
			string qry = String.Format("Update {0} Set MSRMNTValueL = 0.0, MSRMNTValueR = 0.0, MSRMNTLengthL = 0.0, MSRMNTLengthR = 0.0, MSRMNTAreaL = 0.0, " +
												  "MSRMNTAreaR = 0.0, MSRMNTVolumeL = 0.0, MSRMNTVolumeR = 0.0", DBTbl.alcPMMeasurements.ToString());
			Datastore.ExecScript(qry);
			qry = String.Format("Update {0} Set MIValueL = 0.0, MIValueR = 0.0, MILengthL = 0.0, MILengthR = 0.0, MIAreaL = 0.0, MIAreaR = 0.0, MIVolumeL = 0.0, MIVolumeR = 0.0",
				DBTbl.alcPMMeasurementInstances.ToString());
			Datastore.ExecScript(qry);
		}

		/// <summary>
		/// Drops the two columns added in step 11_12.
		/// </summary>
		protected virtual void dbUpdateV2_14_15()
		{
			Datastore.DropColumn(DBTbl.alcPMMeasurements.ToString(), "MSRMNTPenWidth");
			Datastore.DropColumn(DBTbl.alcPMMeasurements.ToString(), "MSRMNTColorAlphaBlending");
		}

		/// <summary>
		/// Empty step that still advances the version.
		/// </summary>
		protected virtual void dbUpdateV2_15_16()
		{
			//nothing
		}

		/// <summary>
		/// Removes stored-data rows with code HiddenLayers for every user and project.
		/// </summary>
		protected virtual void dbUpdateV2_16_17()
		{
			Datastore.ExecScript("Delete From alcRTInfo Where RTCode = 'HiddenLayers'");
		}

		/// <summary>
		/// Adds eight expression columns to instances, guarded by a check on MILExpr alone. Then
		/// drops whichever instance and measurement volume columns exist.
		/// </summary>
		protected virtual void dbUpdateV2_17_18()
		{
			string tbl = DBTbl.alcPMMeasurementInstances.ToString();
			if (!Datastore.ColumnExists(tbl, MsrmntInstncFields.MILExpr.ToString()))
				Datastore.AddColumns(
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MILExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MIRExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MILengthExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MILengthLExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MILengthRExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MIAreaExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MIAreaLExpr.ToString(),
						MaxSize = true
					},
					new DBTableColumn
					{
						TableName = tbl,
						Tp = DBTableColumnType.sdbStr,
						Name = MsrmntInstncFields.MIAreaRExpr.ToString(),
						MaxSize = true
					}
				);
			string[] flds = new[] { "MIVolume", "MIVolumeL", "MIVolumeR" };
			foreach (string fld in flds)
				if (Datastore.ColumnExists(tbl, fld))
					Datastore.DropColumn(DBTbl.alcPMMeasurementInstances.ToString(), fld);
			flds = new[] { "MSRMNTVolumeL", "MSRMNTVolumeR" };
			foreach (string fld in flds)
				if (Datastore.ColumnExists(DBTbl.alcPMMeasurements.ToString(), fld))
					Datastore.DropColumn(DBTbl.alcPMMeasurements.ToString(), fld);
		}

		protected virtual void dbUpdateV2_18_19()
		{
	//dummy blank for future
		}

		/// <summary>
		/// Adds a 20-character MSRMNTLabel column.
		/// </summary>
		protected virtual void dbUpdateV2_19_20()
		{
			Datastore.AddColumns(
			  new DBTableColumn
				  {
				  TableName = DBTbl.alcPMMeasurements.ToString(),
				  Tp = DBTableColumnType.sdbStr,
				  Name = "MSRMNTLabel",
				  Size = 20
			  });
		}

    /// <summary>
    /// Creates alcPMIfcMsrmnts, keyed by (IfcMsrmntProjId, IfcMsrmntId) with a unique index that
    /// adds IfcMsrmntWBSId. Also creates alcPMIfcMsrmntVersions, keyed by project, measurement and
    /// model. LoadIfcMsrmnts and LoadIfcMsrmntVersions read these tables.
    /// </summary>
    protected virtual void dbUpdateV2_20_21()
	  {
	    var tbl = DBTbl.alcPMIfcMsrmnts.ToString();
	    Datastore.CreateTable(tbl, new DBTableColumn
	      {
	        Tp = DBTableColumnType.sdbGID,
	        Name = "IfcMsrmntProjId",
	        NotNull = true
	      }, new DBTableColumn
	        {
	          Tp = DBTableColumnType.sdbGID,
	          Name = "IfcMsrmntId",
	          NotNull = true
	        }, new DBTableColumn
	          {
	            Tp = DBTableColumnType.sdbGID,
	            Name = "IfcMsrmntDocId",
	            NotNull = true
	          }, new DBTableColumn
	            {
	              Tp = DBTableColumnType.sdbGID,
	              Name = "IfcMsrmntOwnerId"
	            }, new DBTableColumn
	              {
	                Tp = DBTableColumnType.sdbStr,
	                Name = "IfcMsrmntDescr",
	                Size = 100
	              }, new DBTableColumn
	                {
	                  Tp = DBTableColumnType.sdbStr,
	                  Name = "IfcMsrmntFilterElmntsType",
	                  Size = 50
	                }, new DBTableColumn
	                  {
	                    Tp = DBTableColumnType.sdbStr,
	                    Name = "IfcMsrmntFilterActiveStr",
	                    MaxSize = true
	                  }, new DBTableColumn
	                    {
	                      Tp = DBTableColumnType.sdbStr,
	                      Name = "IfcMsrmntFilterElmntsUnChecked",
	                      MaxSize = true
	                    }, new DBTableColumn
	                      {
	                        Tp = DBTableColumnType.sdbStr,
	                        Name = "IfcMsrmntExpression",
	                        MaxSize = true
	                      }, new DBTableColumn
	                        {
	                          Tp = DBTableColumnType.sdbStr,
	                          Name = "IfcMsrmntVisibleProps",
	                          MaxSize = true
	                        }, new DBTableColumn
	                          {
	                            Tp = DBTableColumnType.sdbGID,
	                            Name = "IfcMsrmntWBSId",
	                            NotNull = true
	                          }, new DBTableColumn
	                            {
	                                Tp = DBTableColumnType.sdbMemo,
	                                Name = "IfcMsrmntElmntsLayout"
	                            }
	              );
	    Datastore.CreateIndex(new DBTableKey
	      {
	          TableName = tbl,
	          KeyName = tbl + "_I00",
	          IsPrimary = true,
	          Clmns = new List<string>
										{
											"IfcMsrmntProjId",
                      "IfcMsrmntId"
										}
	      });
	    Datastore.CreateIndex(new DBTableKey
	      {
	          TableName = tbl,
	          KeyName = tbl + "_I01",
	          IsUnique = true,
	          Clmns = new List<string>
										{
											"IfcMsrmntProjId",
                      "IfcMsrmntWBSId",
                      "IfcMsrmntId",
										}
	      });

      var tblV = DBTbl.alcPMIfcMsrmntVersions.ToString();
      Datastore.CreateTable(tblV, new DBTableColumn
        {
	        Tp = DBTableColumnType.sdbGID,
	        Name = "IMVProjId",
	        NotNull = true
	      }, new DBTableColumn
	        {
	          Tp = DBTableColumnType.sdbGID,
	          Name = "IMVMsrmntId",
	          NotNull = true
	        }, new DBTableColumn
	          {
	            Tp = DBTableColumnType.sdbGID,
	            Name = "IMVModelId",
	            NotNull = true
	          }, new DBTableColumn
	            {
	              Tp = DBTableColumnType.sdbByte,
	              Name = "IMVFlag",
	              NotNull = true
	            }, new DBTableColumn
	              {
	                Tp = DBTableColumnType.sdbDbl,
	                Name = "IMVValue",
	                NotNull = true
	              }
        );
      Datastore.CreateIndex(new DBTableKey
      {
	        TableName = tblV,
	        KeyName = tblV + "_I00",
	        IsPrimary = true,
	        Clmns = new List<string>
										{
											"IMVProjId",
                      "IMVMsrmntId",
											"IMVModelId"
										}
	    });
	  }

    /// <summary>
    /// Adds DRNGVersionId, which LoadIfcMsrmnts compares to limit IFC measurements to a model's
    /// version and lower ones.
    /// </summary>
    protected virtual void dbUpdateV2_21_22()
    {
      Datastore.AddColumns(
        new DBTableColumn
        {
          TableName = DBTbl.alcPMDrawings.ToString(),
          Tp = DBTableColumnType.sdbInt,
          Name = "DRNGVersionId"
        });
    }

		/// <summary>
		/// Fills exnDBUpdateMethodsV2 with the 22 steps in the order of their name suffixes, 00_01
		/// through 21_22. Once it is set, CurVersionId reports 6.
		/// </summary>
		protected override void SetDBUpdateInfoV2()
		{
			exnDBUpdateMethodsV2 = new exnDBUpdate[] { dbUpdateV2_00_01, dbUpdateV2_01_02, dbUpdateV2_02_03, dbUpdateV2_03_04, dbUpdateV2_04_05, dbUpdateV2_05_06, dbUpdateV2_06_07,
						dbUpdateV2_07_08, dbUpdateV2_08_09, dbUpdateV2_09_10, dbUpdateV2_10_11, dbUpdateV2_11_12, dbUpdateV2_12_13, dbUpdateV2_13_14, dbUpdateV2_14_15,
						dbUpdateV2_15_16, dbUpdateV2_16_17, dbUpdateV2_17_18, dbUpdateV2_18_19, dbUpdateV2_19_20, dbUpdateV2_20_21, dbUpdateV2_21_22 };
		}

		#endregion
	}
}
