/*
 * Checks that projects are created, selected and persisted, and that database schemas are created
 * and upgraded per service. Each test works on a database file from TestDb. A second Services
 * opened on the same file confirms what was actually written. The version tests read alcDBStatusEx
 * and change it directly to set up upgrades that are pending or too new.
 */
using System;
using System.Data;
using HostServices;
using ILStandardLIB;
using Xunit;

namespace HostServices.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void ProjectIsCreatedSelectedAndKeepsItsDataCategoriesTypeAndTemplateParams()
        {
            string file = TestDb.NewFile();
            Services sv = TestDb.Open(file);
            var id = Guid.NewGuid();
            // An empty file name creates the project in the database that is already open.
            Assert.True(sv.ProjectsHostServices.SetupNewProject(id, "", "P1", "First", null));
            sv.ProjectsHostServices.SetProjGID(id);
            DataSet ds = sv.LoadData(Guid.Empty, null, new[] { DataItem.diProjectData, DataItem.diCategories }, null, null);
            ds.Tables[0].Rows[0]["ProjTitle"] = "Renamed";
            // The category values are positional: project id, a new id, then the description read
            // back as MCDescr.
            ds.Tables[1].Rows.Add(id, Guid.NewGuid(), "Walls");
            sv.SaveData(Guid.Empty, ds);
            // A second project is created in the same file before the project type and template
            // parameters are set.
            Assert.True(sv.ProjectsHostServices.SetupNewProject(Guid.NewGuid(), "", "P2", "Second", null));
            sv.ProjectsHostServices.SetProjType(2);
            sv.ProjectsHostServices.SaveTemplateParams(ilStandardLIB.StrToStream("<params a='1'/>"));
            // The second save replaces the first. The reopened file reads back a='2' and holds a
            // single alcPMInfo row.
            sv.ProjectsHostServices.SaveTemplateParams(ilStandardLIB.StrToStream("<params a='2'/>"));

            // A fresh Services on the same file shows that the changes were written, not just
            // cached.
            Services again = TestDb.Open(file);
            again.ProjectsHostServices.SetProjGID(id);
            DataSet back = again.LoadData(Guid.Empty, null, new[] { DataItem.diProjectData, DataItem.diCategories }, null, null);
            Assert.Equal("P1 Renamed", back.Tables[0].Rows[0]["ProjCode"] + " " + back.Tables[0].Rows[0]["ProjTitle"]);
            Assert.Equal("Walls", back.Tables[1].Rows[0]["MCDescr"]);
            Assert.Equal(2, again.ProjectsHostServices.ProjType);
            // Exactly one project row is expected to carry type 2.
            Assert.Single(TestDb.Query(again, "Select * From alcPMProjects Where ProjType = 2").Rows);
            Assert.Equal("<params a='2'/>", ilStandardLIB.StreamToStr(again.ProjectsHostServices.LoadTemplateParams()));
            Assert.Single(TestDb.Query(again, "Select * From alcPMInfo").Rows);
        }

        [Fact]
        public void SetupWithAFileNameMakesANewProjectDatabaseThere()
        {
            // The Services opened here has no file name. The project's file is named only in the
            // SetupNewProject call below.
            Services sv = TestDb.Open("");
            string file = TestDb.NewFile();
            var id = Guid.NewGuid();
            // Giving a file name makes the project in that file. Opening that file directly then
            // finds the project's code.
            Assert.True(sv.ProjectsHostServices.SetupNewProject(id, file, "NEW", "In its own file", null));

            Services onFile = TestDb.Open(file);
            onFile.ProjectsHostServices.SetProjGID(id);
            Assert.Equal("NEW", onFile.LoadData(Guid.Empty, null, new[] { DataItem.diProjectData }, null, null).Tables[0].Rows[0]["ProjCode"]);
        }
    }

    public class DatabaseVersionTests
    {
        /// <summary>
        /// Returns the recorded schema version for one service id from alcDBStatusEx.
        /// </summary>
        static int Version(Services sv, int serviceId)
        {
            return Convert.ToInt32(TestDb.Query(sv, "Select VersionId From alcDBStatusEx Where ServiceId = " + serviceId).Rows[0][0]);
        }

        [Fact]
        public void NewDatabaseIsCreatedAtTheCurrentVersionOfEachService()
        {
            Services sv = TestDb.Open(TestDb.NewFile());
            Assert.NotNull(sv.LibHostServices);
            Assert.NotNull(sv.AppMngmntHostServices);

            // A new file is expected to record versions 22, 1, and 2 for service ids 2, 101, and
            // 1002.
            Assert.Equal(22, Version(sv, 2));
            Assert.Equal(1, Version(sv, 101));
            Assert.Equal(2, Version(sv, 1002));
            Assert.Equal("1.0", TestDb.Query(sv, "Select DBVersion From alcDBStatus").Rows[0][0]);
            var ds = sv.ProjectsHostServices.Datastore;
            Assert.True(ds.ColumnExists("alcPMDrawings", "DRNGVersionId") && ds.ColumnExists("alcPMWP", "WPUIText") && ds.ColumnExists("alcPMGroups", "IsTemp"));
            // These columns are expected to be absent from a freshly created schema.
            Assert.False(ds.ColumnExists("alcPMWP", "WPKeyEx2") || ds.ColumnExists("alcPMMeasurements", "MSRMNTPenWidth") || ds.ColumnExists("alcPMMeasurements", "MSRMNTVolumeL"));
            Assert.True(ds.ColumnExists("alcLIBShapes", "ShpSidesNo") && ds.ColumnExists("alcUL", "ULModules") && ds.ColumnExists("alcAMUsers", "Modules"));
        }

        [Fact]
        public void PendingUpdatesRunOnceAndANewerDatabaseThrows()
        {
            string file = TestDb.NewFile();
            Services sv = TestDb.Open(file);
            var ds = sv.ProjectsHostServices.Datastore;
            // Dropping the column and setting service 2 back to version 21 makes the file look one
            // update behind.
            ds.DropColumn("alcPMDrawings", "DRNGVersionId");
            ds.ExecScript("Update alcDBStatusEx Set VersionId = 21 Where ServiceId = 2");

            // The second open must find nothing pending. This shows that the update ran only once
            // and was recorded.
            Assert.NotNull(TestDb.Open(file).ProjectsHostServices);
            Assert.NotNull(TestDb.Open(file).ProjectsHostServices);
            // Cached schema is cleared so that ColumnExists reads the upgraded table.
            ds.ClearSchemaTables();
            Assert.True(ds.ColumnExists("alcPMDrawings", "DRNGVersionId"));
            Assert.Equal(22, Version(sv, 2));

            // Version 23 is above the 22 this code creates, so opening the file is expected to
            // throw.
            ds.ExecScript("Update alcDBStatusEx Set VersionId = 23 Where ServiceId = 2");
            Assert.ThrowsAny<Exception>(() => TestDb.Open(file).ProjectsHostServices);
        }
    }
}
