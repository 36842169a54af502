/*
 * Exercises project operations on the data built by ProjectSample: groups and their items, removal
 * of temporary groups, runtime info rows, copying and exporting a project, and a batched save that
 * rolls back. Each test builds its own ProjectSample on a new database file, so no state passes
 * between tests. Data is read with Services.LoadData into a DataSet, edited with TestDb.Row, and
 * written back with SaveData. ProjectSample.Load then reads the stored rows again to check them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using HostServices;
using HostServices.ProjectHostServices;
using Xunit;
using static HostServices.Tests.TestDb;

namespace HostServices.Tests
{
    public class ProjectOperationsTests
    {
        [Fact]
        public void ProjectGroupsAndTheirItemsAreAddedLoadedTogetherAndCleared()
        {
            var s = new ProjectSample();
            // Group ids are handed out in order of adding, so the first group gets Id 1 and the
            // second Id 2.
            Assert.Equal(1, s.Ps.AddProjectGroup(Guid.Empty, new ProjectGroupAddParams { Name = "Selection", GroupType = 0, IsTemp = true }).Rows[0]["Id"]);
            Assert.Equal(2, s.Ps.AddProjectGroup(Guid.Empty, new ProjectGroupAddParams { Name = "Kept", GroupType = 1 }).Rows[0]["Id"]);
            // A third group that reuses the name "Kept" is expected to be rejected with an
            // exception.
            Assert.ThrowsAny<Exception>(() => s.Ps.AddProjectGroup(Guid.Empty, new ProjectGroupAddParams { Name = "Kept" }));

            // The tables come back in the order of the DataItem array: Tables[0] holds the groups
            // and Tables[1] the group items.
            DataSet ds = s.Sv.LoadData(Guid.Empty, null, new[] { DataItem.diProjectGroups, DataItem.diProjectGroupItems }, null, null);
            // Group 1 gets M1 and its child M1C, and group 2 gets only M1.
            foreach (var item in new[] { Tuple.Create(1, s.M1), Tuple.Create(1, s.M1C), Tuple.Create(2, s.M1) })
                TestDb.Row(ds.Tables[1], "ProjId", s.P, "GroupId", item.Item1, "ItemId", item.Item2);
            s.Sv.SaveData(Guid.Empty, ds);

            // Parameters line up with the items by position, so only the items are filtered to
            // group 1. The groups stay unfiltered, which gives 2 groups and 2 items.
            ds = s.Sv.LoadData(Guid.Empty, null, new[] { DataItem.diProjectGroups, DataItem.diProjectGroupItems }, null, new object[] { null, new ProjectGroupLoadingParams { Id = 1 } });
            Assert.Equal(new[] { 2, 2 }, ds.Tables.Cast<DataTable>().Select(t => t.Rows.Count));
            // Sorted by Id, the IsTemp column reads 1 for group 1 and 0 for group 2.
            Assert.Equal(new List<int> { 1, 0 }, Col(ds.Tables[0], "IsTemp", "Id").Select(Convert.ToInt32).ToList());
            Assert.Equal(new List<object> { "Slab", "Slab edge" }, Col(s.Ps.LoadGroupMsrmnts(1), "MSRMNTDescr"));
            // MsrmntsGroupId limits the measurements to those in group 2, which is only M1.
            Assert.Equal(new List<object> { "Slab" }, Col(s.Load(DataItem.diMsrmnts2d, new MsrmntsLoadParams { MsrmntsGroupId = 2 }), "MSRMNTDescr"));

            // With true the group row is kept and only its items are removed. That leaves 2 groups
            // and 1 item, the M1 entry of group 2.
            s.Ps.ClearProjectGroup(1, true);
            Assert.Equal(new[] { 2, 1 }, new[] { DataItem.diProjectGroups, DataItem.diProjectGroupItems }.Select(i => s.Load(i).Rows.Count));
            // With false the group row goes as well, together with its remaining item.
            s.Ps.ClearProjectGroup(2, false);
            Assert.Equal(new List<object> { "Selection" }, Col(s.Load(DataItem.diProjectGroups), "Name"));
            Assert.Empty(s.Load(DataItem.diProjectGroupItems).Rows);
        }

        [Fact]
        public void TemporaryGroupsOlderThanTwoDaysAreCleared()
        {
            var s = new ProjectSample();
            // Ids 1 to 3 follow this order. Only "old but kept" gets GroupType 1.
            foreach (string name in new[] { "old", "new", "old but kept" })
                s.Ps.AddProjectGroup(Guid.Empty, new ProjectGroupAddParams { Name = name, GroupType = name == "old but kept" ? 1 : 0, IsTemp = true });
            DataSet ds = s.Sv.LoadData(Guid.Empty, null, new[] { DataItem.diProjectGroups, DataItem.diProjectGroupItems }, null, null);
            // The pattern 'old*' matches both "old" and "old but kept", so both are given a
            // LastUpdate five days back.
            foreach (DataRow g in ds.Tables[0].Select("Name Like 'old*'"))
                g["LastUpdate"] = DateTime.UtcNow.AddDays(-5);
            // The item belongs to group 1, "old", so it is expected to go when that group is
            // removed.
            TestDb.Row(ds.Tables[1], "ProjId", s.P, "GroupId", 1, "ItemId", s.M1);
            s.Sv.SaveData(Guid.Empty, ds);

            // "new" survives because its LastUpdate is recent. "old but kept" survives despite its
            // age because its GroupType is 1.
            s.Ps.ClearTemporaryProjectGroups();
            Assert.Equal(new List<object> { "new", "old but kept" }, Col(s.Load(DataItem.diProjectGroups), "Name"));
            Assert.Empty(s.Load(DataItem.diProjectGroupItems).Rows);
        }

        [Fact]
        public void RunTimeInfoKeepsOneRowPerKeyWithTheLastData()
        {
            var s = new ProjectSample();
            Guid user = Guid.NewGuid(), reference = Guid.NewGuid();
            s.Ps.UpdateRTInfo(user, s.P, reference, "Layout", "first", new MemoryStream(new byte[] { 1 }));
            // This call has the same user, project, reference and name as the one before it, so it
            // is expected to replace that row rather than add a second one.
            s.Ps.UpdateRTInfo(user, s.P, reference, "Layout", "second", new MemoryStream(new byte[] { 2, 3 }));
            // This row has a 4001-character info and a null stream. The check below expects it to
            // read back as an empty string.
            s.Ps.UpdateRTInfo(user, s.P, reference, "Other", new string('x', 4001), null);

            DataTable rt = s.Ps.LoadRTInfo(user, s.P, reference, "Layout");
            Assert.Equal("second", rt.Rows.Cast<DataRow>().Single()["RTDataInfo"]);
            Assert.Equal(new byte[] { 2, 3 }, rt.Rows[0]["RTData"]);
            Assert.Equal("", s.Ps.LoadRTInfo(user, s.P, reference, "Other").Rows[0]["RTDataInfo"]);
            // Only the "Layout" key is cleared, and the "Other" row stays.
            s.Ps.ClearRTInfo(user, s.P, reference, "Layout");
            Assert.Empty(s.Ps.LoadRTInfo(user, s.P, reference, "Layout").Rows);
            Assert.Single(s.Ps.LoadRTInfo(user, s.P, reference, "Other").Rows);
        }

        [Fact]
        public void ProjectIsCopiedUnderANewIdAndCodeAndExportedToANewFile()
        {
            var s = new ProjectSample();
            Guid copy = Guid.NewGuid();
            // The project's tables are loaded under the id `copy`. Selecting `copy` later finds
            // the same data, so saving these tables makes a second project.
            DataSet ds = s.Ps.LoadProjectTables(Guid.Empty, s.P, copy, null);
            string code = ds.Tables["alcPMProjects"].Rows[0]["ProjCode"].ToString();
            // No project has the suffixed code yet, so the first suggestion is code + "_1". Once
            // the copy is saved with that code, the next suggestion becomes "_2".
            Assert.Equal(code + "_1", s.Ps.AdjustProjCode(Guid.Empty, ds));
            s.Ps.SaveProjectTables(Guid.Empty, ds, null, null);
            Assert.Equal(code + "_2", s.Ps.AdjustProjCode(Guid.Empty, s.Ps.LoadProjectTables(Guid.Empty, s.P, Guid.NewGuid(), null)));

            foreach (Guid proj in new[] { s.P, copy })
            {
                s.Ps.SetProjGID(proj);
                // Both projects hold 3 WBS rows (W1–W3), 4 drawing rows (D, S1, S2, V1) and 3
                // measurements (M1, M1C, R1).
                Assert.Equal(new[] { 3, 4, 3 }, new[] { DataItem.diWBS, DataItem.diDrawings, DataItem.diMsrmnts2d }.Select(i => s.Load(i).Rows.Count));
                Assert.Equal(proj == s.P ? code : code + "_1", s.Load(DataItem.diProjectData).Rows[0]["ProjCode"]);
                // W1 keeps its own id in the copy, while its ObjParentGID points to the project it
                // now belongs to.
                Assert.Equal(proj, s.Load(DataItem.diWBS).Select("WPGID = '" + s.W1 + "'")[0]["ObjParentGID"]);
            }

            string file = TestDb.NewFile();
            // The export writes only project P into a new file. Reopening that file finds P's
            // original code and its 3 measurements.
            Assert.True(s.Ps.ExportProject(Guid.Empty, s.P, file));
            Services exported = TestDb.Open(file);
            exported.ProjectsHostServices.SetProjGID(s.P);
            Assert.Equal(code, exported.LoadData(Guid.Empty, null, new[] { DataItem.diProjectData }, null, null).Tables[0].Rows[0]["ProjCode"]);
            Assert.Equal(3, exported.LoadData(Guid.Empty, null, new[] { DataItem.diMsrmnts2d }, null, null).Tables[0].Rows.Count);
        }

        [Fact]
        public void BatchedSaveWritesMeasurementsWithTreeRowsLinksAndInstancesOrNothing()
        {
            var s = new ProjectSample();
            Guid m2 = Guid.NewGuid();
            // Tables 0 to 2 are the measurements, their work-item links and their instances, in
            // this order.
            var items = new[] { DataItem.diMsrmnts2d, DataItem.diMeasurementWPs, DataItem.diMeasurementInstances };
            DataSet ds = s.Sv.LoadData(Guid.Empty, null, items, null, new object[] { new MsrmntsLoadParams() });
            s.Measurement(ds.Tables[0], m2, s.S1, s.S1, (int)MSRMNT.rt2DCircle, "Column");
            ds.Tables[0].Select("MSRMNTGID = '" + s.M1 + "'")[0]["MSRMNTDescr"] = "Floor slab";
            TestDb.Row(ds.Tables[1], "ProjGID", s.P, "MSRMNTGID", m2, "WPGID", s.W3, "Value", 7.0);
            // This deletes M1C's link to W2.
            ds.Tables[1].Select("MSRMNTGID = '" + s.M1C + "'")[0].Delete();
            // This deletes instance 2 of M1, leaving M1/1 and M1C/1.
            ds.Tables[2].Select("MIMeasurementGID = '" + s.M1 + "' and MIId = 2")[0].Delete();
            s.Sv.SaveData(Guid.Empty, ds, scriptSave: true);

            // After a successful save the DataSet holds no pending changes.
            Assert.False(ds.HasChanges());
            // Only M1 (renamed) and the new m2 have S1 as parent. M1C's parent is M1 and R1's is
            // S2, so sorted by description the result is "Column", "Floor slab".
            Assert.Equal(new List<object> { "Column", "Floor slab" }, Col(s.Load(DataItem.diMsrmnts2d, new MsrmntsLoadParams { ParentId = s.S1 }), "MSRMNTDescr"));
            Assert.Equal(new HashSet<object> { s.W1, s.W3 }, new HashSet<object>(Col(s.Load(DataItem.diMeasurementWPs), "WPGID")));
            Assert.Equal(2, s.Load(DataItem.diMeasurementInstances).Rows.Count);

            ds = s.Sv.LoadData(Guid.Empty, null, items, null, new object[] { new MsrmntsLoadParams() });
            ds.Tables[0].Select("MSRMNTGID = '" + s.M1 + "'")[0]["MSRMNTDescr"] = "not saved";
            // This link repeats the m2–W3 pair that is already stored, so the save is expected to
            // fail.
            TestDb.Row(ds.Tables[1], "ProjGID", s.P, "MSRMNTGID", m2, "WPGID", s.W3, "Value", 1.0);
            Assert.ThrowsAny<Exception>(() => s.Sv.SaveData(Guid.Empty, ds, scriptSave: true));
            // The rename saved together with the failing row was not written either, and the link
            // count is still 2. So the whole batch is dropped.
            Assert.Equal("Floor slab", s.Load(DataItem.diMsrmnts2d, new MsrmntsLoadParams { MsrmntId = s.M1 }).Rows[0]["MSRMNTDescr"]);
            Assert.Equal(2, s.Load(DataItem.diMeasurementWPs).Rows.Count);
        }
    }
}
