using System;
using System.IO;
using exnHost;
using HostServices;

namespace HostServices.Tests
{
    /// <summary>Services of the file mode on a database file made for the test.</summary>
    static class TestDb
    {
        public static string NewFile()
        {
            return Path.Combine(Path.GetTempPath(), "hs-test-" + Guid.NewGuid().ToString("N") + ".db");
        }

        public static Services Open(string file)
        {
            CommonInfo.exnServices = new exnHostServices();
            return new Services(new ExnDataStores { Proj = new DatastoreSpec { AppMode = ApplicationMode.exnSQLServerCompact, Filename = file } });
        }

        /// <summary>A new database with one project in it, selected.</summary>
        public static Services WithProject(out Guid projId)
        {
            Services sv = Open(NewFile());
            projId = Guid.NewGuid();
            sv.ProjectsHostServices.SetupNewProject(projId, "", "P-" + projId.ToString("N").Substring(0, 6), "Project", null);
            sv.ProjectsHostServices.SetProjGID(projId);
            return sv;
        }

        /// <summary>Adds a row given as column name, value, name, value, ...</summary>
        public static System.Data.DataRow Row(System.Data.DataTable table, params object[] nameValues)
        {
            System.Data.DataRow row = table.NewRow();
            for (int i = 0; i < nameValues.Length; i += 2)
                row[(string)nameValues[i]] = nameValues[i + 1];
            table.Rows.Add(row);
            return row;
        }

        /// <summary>The values of a column, in the order of sortColumn (the column itself when none).</summary>
        public static System.Collections.Generic.List<object> Col(System.Data.DataTable t, string col, string sortColumn = null)
        {
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(t.Select("", sortColumn ?? col), r => r[col]));
        }

        public static System.Data.DataTable Query(Services sv, string sql)
        {
            return sv.ProjectsHostServices.Datastore.CreateAndLoadDatatable("q", sql);
        }
    }
}
