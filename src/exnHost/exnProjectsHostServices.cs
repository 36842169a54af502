/*
 * Keeps the projects of the file mode in one database file, whose store is opened from dsSpec on
 * first use and cached in m_Datastore. CheckDB builds the schema only when alcPMProjects is
 * missing, through InitializeProjectsDatabase, which creates every table with its primary key and
 * then hands the store to DBCreated. Until a file is named, Datastore stays null and
 * PerformCheckDBEx reports false.
 */
using System;
using System.IO;
using HostServices;
using ILVSLib.Datastores;
using static exnHost.exnSchema;

namespace exnHost
{
    /// <summary>
    /// Projects of the file mode. A service made with no file name, as ExportProject makes it,
    /// gets its file from SetupNewProject.
    /// </summary>
    public class exnProjectsHostServices : ProjectsService
    {
        public exnProjectsHostServices(DatastoreSpec dsSpec) : base(dsSpec)
        {
        }

        protected override ApplicationMode AppMode
        {
            get { return ApplicationMode.exnSQLServerCompact; }
        }

        public override Datastore Datastore
        {
            // With no file name Open returns null, and a null is not cached, so every read tries
            // again until dsSpec names a file.
            get { return m_Datastore ?? (m_Datastore = Open(dsSpec)); }
        }

        protected override bool PerformCheckDBEx
        {
            // Reading Datastore here may open the file as a side effect.
            get { return Datastore != null; }
        }

        public override bool AllowScriptSave
        {
            get { return true; }
        }

        protected override void SetDBUpdateInfo()
        {
            DBVersions = new[] { "1.0" };
        }

        protected override void CheckDB()
        {
            // The one table alcPMProjects decides it: a file that already has it is left as it is.
            if (Datastore != null && !Datastore.TableExists(DBTbl.alcPMProjects.ToString()))
                InitializeProjectsDatabase(Datastore);
        }

        /// <summary>
        /// Creates the tables as they stand at update version 6; DBCreated then runs the later
        /// updates.
        /// </summary>
        public override bool InitializeProjectsDatabase(Datastore dstr)
        {
            // Create makes the table and a unique index named table + "_I00" over the
            // comma-separated key fields, e.g. "MCProjGID,MCGID".
            Create(dstr, "alcDBStatus", "DBGID", Gid("DBGID"), Str("DBVersion", 20), Date("DBCreated"), Gid("DBLogVersion"), Int("DBApp"));
            Create(dstr, DBTbl.alcPMProjects.ToString(), "ProjGID", Gid("ProjGID"), Str("ProjCode", 50), Str("ProjTitle", 255));
            Create(dstr, DBTbl.alcPMMeasurementCategs.ToString(), "MCProjGID,MCGID", Gid("MCProjGID"), Gid("MCGID"), Str("MCDescr", 100));
            Create(dstr, DBTbl.alcPMWP.ToString(), "WPProjGID,WPGID", Gid("WPProjGID"), Gid("WPGID"), Memo("WPDescr"), Str("WPUnit", 20), Dbl("WPPrice"), Str("WPCode", 50));
            // Both tree tables get the same columns, keyed by root and object id.
            foreach (DBTbl tree in new[] { DBTbl.alcTMTrees, DBTbl.alcTMTreesEx })
                Create(dstr, tree.ToString(), "ObjTreeRootGID,ObjGID", Gid("ObjTreeRootGID"), Gid("ObjGID"), Str("ObjType", 4), Gid("ObjParentGID"), Int("ObjPos"), Int("ObjTreeModificationCntr"));
            Create(dstr, DBTbl.alcPMFolders.ToString(), "FldrProjId,FldrId", Gid("FldrProjId"), Gid("FldrId"), Str("FldrDescr", 100));
            Create(dstr, DBTbl.alcPMDrawings.ToString(), "DRNGProjGID,DRNGGID", Gid("DRNGProjGID"), Gid("DRNGGID"), Gid("DRNGDrawingGID"), Str("DRNGTitle", 100),
                Int("DRNGType"), Int("DRNGOperationMode"), Str("DRNGSupportPath", 255), Str("DRNGOriginalPath", 255), Memo("DRNGProperties"), Image("DRNGDoc"));
            Create(dstr, DBTbl.alcPMMeasurements.ToString(), "MSRMNTProjGID,MSRMNTGID", Gid("MSRMNTProjGID"), Gid("MSRMNTGID"), Gid("MSRMNTDRNGGID"), Gid("MSRMNTOwnerGID"),
                Int("MSRMNTType"), Str("MSRMNTDescr", 100));
            Create(dstr, DBTbl.alcPMMeasurementWPs.ToString(), "ProjGID,MSRMNTGID,WPGID", Gid("ProjGID"), Gid("MSRMNTGID"), Gid("WPGID"), Dbl("Value"));
            Create(dstr, DBTbl.alcPMMeasurementInstances.ToString(), "MIProjGID,MIMeasurementGID,MIId", Gid("MIProjGID"), Gid("MIMeasurementGID"), Int("MIId"), Str("MIDescr", 100));
            Create(dstr, DBTbl.alcPMMeasurementInstancesWPs.ToString(), "ProjGID,MSRMNTGID,InstanceId,WPGID", Gid("ProjGID"), Gid("MSRMNTGID"), Int("InstanceId"), Gid("WPGID"));
            Create(dstr, DBTbl.alcPMMeasurementFigureAnalysis.ToString(), "MFAProjGID,MFAMeasurementGID,MFADrawingHandle,MFAFigureId",
                Gid("MFAProjGID"), Gid("MFAMeasurementGID"), Str("MFADrawingHandle", 50), Int("MFAFigureId"));
            Create(dstr, DBTbl.alcPMMsrmntRebarElements.ToString(), "MREProjId,MREMsrmntId,MREId", Gid("MREProjId"), Gid("MREMsrmntId"), Gid("MREId"), Gid("MREWBSId"),
                Dbl("MREWeight"), Str("MRELengthAnalysis", 100), Dbl("MRERebarSizeWeight"), Dbl("MRETotalLen"), Gid("MRETblLibShapeId"));
            Create(dstr, DBTbl.alcPMMsrmntParams.ToString(), "MPProjGID,MPMsrmntGID,MPId,MPCode", Gid("MPProjGID"), Gid("MPMsrmntGID"), Int("MPId"), Str("MPCode", 10));
            Create(dstr, DBTbl.alcPMMsrmntFormulae.ToString(), "MFProjGID,MFMsrmntGID,MFId,MFCode", Gid("MFProjGID"), Gid("MFMsrmntGID"), Int("MFId"), Str("MFCode", 10));
            // The key is project and code, not INFGID, so a project holds at most one row per
            // code.
            Create(dstr, "alcPMInfo", "INFProjGID,INFCode", Gid("INFGID"), Str("INFCode", 20), Gid("INFProjGID"), Memo("INFData"));
            Create(dstr, "alcRTInfo", "RTUserGID,RTProjGID,RTRefGID,RTCode", Gid("RTUserGID"), Gid("RTProjGID"), Gid("RTRefGID"), Str("RTCode", 50),
                Memo("RTDataInfo"), Image("RTData"), Date("RTTimeStamp"));
            DBCreated(dstr);
            // A failing Create throws out of this method instead of returning false.
            return true;
        }

        /// <summary>
        /// A file name makes a new project database there; a project id writes the project row
        /// with its code and title.
        /// </summary>
        public override bool SetupNewProject(Guid projGID, string fname, string code, string title, object txn)
        {
            // A file name repoints dsSpec and replaces any open store; CheckDB then builds the
            // tables the file lacks, so the insert below finds alcPMProjects.
            if (!string.IsNullOrEmpty(fname))
            {
                dsSpec.Filename = fname;
                m_Datastore = Open(dsSpec);
                CheckDB();
            }
            // Guid.Empty skips the insert, so a call with only a file name just prepares the
            // database. When a key refuses the row, the store reports 0 rows, nothing is written
            // and the method still returns true.
            if (projGID != Guid.Empty)
                Datastore.ExecScript("Insert Into alcPMProjects (ProjGID,ProjCode,ProjTitle,ProjType) Values (@p0,@p1,@p2,0)", txn, projGID, code, title);
            return true;
        }

        /// <summary>
        /// Whether another project holds the code.
        /// </summary>
        public override bool ProjCodeExists(Guid projGID, string projCode)
        {
            // The project's own id is left out, so keeping its current code is no clash; with
            // Guid.Empty every project is checked.
            return Datastore.CreateAndLoadDatatable("codes", "Select ProjGID From alcPMProjects Where (ProjCode = @p0) and (ProjGID <> @p1)", null, projCode, projGID).Rows.Count > 0;
        }

        /// <summary>
        /// Template parameters are kept as project info under TemplateParamsCode for the current
        /// ProjId; SaveTemplateParams writes the same entry.
        /// </summary>
        public override MemoryStream LoadTemplateParams()
        {
            return LoadPMInfo(TemplateParamsCode, ProjId);
        }

        public override void SaveTemplateParams(MemoryStream ms)
        {
            SavePMInfo(ms, TemplateParamsCode, ProjId);
        }
    }
}
