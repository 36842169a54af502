/*
 * Runs the library end to end on one database file: it registers the file-mode host, creates a
 * project, saves two work items and reads them back, lists the library's unit aliases, then
 * exports the project and reads its code from the new file. The host is set before any Services is
 * built, and SetProjGID is called on each Services before LoadData runs on it.
 */
using System;
using System.Data;
using System.IO;
using exnHost;
using HostServices;

namespace Example
{
    /// <summary>
    /// Does what a caller of the library does, on the database file given on the command line:
    /// creates a project, saves and reloads its work items, reads the library and exports the
    /// project to a second file, printing each step.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe <database file>");
                return 1;
            }
            CommonInfo.exnServices = new exnHostServices();
            var services = new Services(new ExnDataStores { Proj = new DatastoreSpec { AppMode = ApplicationMode.exnSQLServerCompact, Filename = Path.GetFullPath(args[0]) } });
            ProjectsService projects = services.ProjectsHostServices;

            Guid projId = Guid.NewGuid();
            // The code comes from the clock, e.g. 14:05:09 gives "DEMO-140509".
            string code = "DEMO-" + DateTime.Now.ToString("HHmmss");
            // In the file-mode projects service an empty file name skips opening a new database,
            // so only the project row is written.
            projects.SetupNewProject(projId, "", code, "Demo project", null);
            projects.SetProjGID(projId);
            Console.WriteLine("Created project {0} in {1}", code, args[0]);

            DataSet wbs = services.LoadData(Guid.Empty, null, new[] { DataItem.diWBS }, null, null);
            AddWorkItem(wbs.Tables[0], projId, "01", "Excavation", "m3", 1);
            AddWorkItem(wbs.Tables[0], projId, "02", "Concrete", "m3", 2);
            services.SaveData(Guid.Empty, wbs);
            // A fresh LoadData shows what reached the file; the empty filter keeps every row and
            // the "ObjPos" sort lists Excavation (1) before Concrete (2).
            foreach (DataRow r in services.LoadData(Guid.Empty, null, new[] { DataItem.diWBS }, null, null).Tables[0].Select("", "ObjPos"))
                Console.WriteLine("Work item saved and reloaded: {0} {1} ({2})", r["WPCode"], r["WPDescr"], r["WPUnit"]);

            foreach (DataRow r in LibData.GetLib(services.ExnDataStores.Lib).UnitAliases.Rows)
                Console.WriteLine("Library unit alias: {0} -> {1}", r["Unit"], r["UnitAlias"]);

            // E.g. data/demo.db gives data/demo.export.db.
            string exportFile = Path.ChangeExtension(Path.GetFullPath(args[0]), ".export.db");
            // Any earlier export is removed first; File.Delete does nothing when the file is
            // absent.
            File.Delete(exportFile);
            projects.ExportProject(Guid.Empty, projId, exportFile);
            // The exported file is opened through a spec that names only the file.
            var exported = new Services(new ExnDataStores { Proj = new DatastoreSpec { Filename = exportFile } });
            exported.ProjectsHostServices.SetProjGID(projId);
            DataTable project = exported.LoadData(Guid.Empty, null, new[] { DataItem.diProjectData }, null, null).Tables[0];
            Console.WriteLine("Exported to {0}; project code read back: {1}", exportFile, project.Rows[0]["ProjCode"]);
            return 0;
        }

        /// <summary>
        /// Fills one row with work item columns and tree columns together: its parent is the
        /// project id and pos orders it among its siblings. The row stays in the Added state until
        /// it is saved.
        /// </summary>
        static void AddWorkItem(DataTable wbs, Guid projId, string code, string descr, string unit, int pos)
        {
            DataRow r = wbs.NewRow();
            r["WPProjGID"] = projId;
            r["WPGID"] = Guid.NewGuid();
            r["WPCode"] = code;
            r["WPDescr"] = descr;
            r["WPUnit"] = unit;
            r["ObjType"] = "0002";
            r["ObjParentGID"] = projId;
            r["ObjPos"] = pos;
            wbs.Rows.Add(r);
        }
    }
}
