/*
 * Checks the project data service against sample project data. It loads each data item with and
 * without its load-parameter object, saves edited, added and deleted rows, and checks deletes and
 * sums that reach across tables. Most tests build a new ProjectSample, read tables through its
 * Load helper, change rows and call SaveData. They then reload, or query raw tables through
 * TestDb, to see what was written. Expected counts and titles follow the sample's rows behind its
 * ids. Sums and Rows turn results into per-id totals and into counts of rows that name an id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HostServices;
using Mono.Data.Sqlite;
using Xunit;
using static HostServices.Tests.TestDb;

namespace HostServices.Tests
{
    public class ProjectDataTests
    {
        /// <summary>
        /// Maps each row's id column to its value as a double; ToDictionary throws on a repeated
        /// id, so each id must appear once in the table.
        /// </summary>
        static Dictionary<Guid, double> Sums(DataTable t, string id, string value)
        {
            return t.Rows.Cast<DataRow>().ToDictionary(r => (Guid)r[id], r => Convert.ToDouble(r[value]));
        }

        [Fact]
        public void WorkItemsAreAddedMovedAndDeletedWithTheirTreeRowsAndMeasurementLinks()
        {
            var s = new ProjectSample();
            Guid w4 = Guid.NewGuid();
            DataTable wbs = s.Load(DataItem.diWBS);
            // New work item w4 under W1 at position 1, added to the loaded table so the save
            // treats it as an insert.
            TestDb.Row(wbs, "WPProjGID", s.P, "WPGID", w4, "WPCode", "01.1", "WPDescr", "sub item", "ObjType", "0002", "ObjParentGID", s.W1, "ObjPos", 1);
            DataRow w2 = wbs.Select("WPGID = '" + s.W2 + "'")[0];
            // W2 gets a new parent and description, then W1 is deleted, and all three changes go
            // out in one save.
            w2["ObjParentGID"] = s.W3;
            w2["WPDescr"] = "moved";
            wbs.Select("WPGID = '" + s.W1 + "'")[0].Delete();
            s.Sv.SaveData(Guid.Empty, wbs.DataSet);

            wbs = s.Load(DataItem.diWBS);
            // Expected parents after reload: w4 still names the deleted W1, W2 names W3, and W3
            // stays under the project P.
            Assert.Empty(wbs.Select("WPGID = '" + s.W1 + "'"));
            Assert.Equal(new object[] { s.W1, s.W3, s.P }, new[] { w4, s.W2, s.W3 }.Select(w => wbs.Select("WPGID = '" + w + "'")[0]["ObjParentGID"]));
            Assert.Equal("moved", wbs.Select("WPGID = '" + s.W2 + "'")[0]["WPDescr"]);
            // alcTMTrees is read raw, so this counts what the save wrote rather than what a loader
            // filters.
            Assert.Equal(3, TestDb.Query(s.Sv, "Select * From alcTMTrees").Rows.Count);
            // Only W2 keeps a measurement link; the deleted W1's link went with it.
            Assert.Equal(new List<object> { s.W2 }, Col(s.Load(DataItem.diMeasurementWPs), "WPGID"));

            // The subset load takes WPId and returns a table named after the data item, holding
            // only that item's row.
            DataTable subset = s.Load(DataItem.diWBSSubset, new WBSLoadParams { WPId = s.W3 });
            Assert.Equal("diWBSSubset", subset.TableName);
            Assert.Equal(new List<object> { s.W3 }, Col(subset, "WPGID"));
        }

        [Fact]
        public void ASaveWhoseCommitFailsIsRolledBack()
        {
            Guid p;
            // A new project in its own store; p is its id and becomes the parent of the added row.
            Services sv = WithProject(out p);
            DataTable wbs = sv.LoadData(Guid.Empty, null, new[] { DataItem.diWBS }, null, null).Tables[0];
            Row(wbs, "WPProjGID", p, "WPGID", Guid.NewGuid(), "WPCode", "01", "WPDescr", "item", "ObjType", "0002", "ObjParentGID", p, "ObjPos", 1);
            // the locks' service makes its tables before another user reads the file, whose lock
            // then holds until the save's commit gives up (after the datastore's 30 s wait)
            Assert.NotNull(sv.AppMngmntHostServices);
            // A second, independent connection to the service's database file, so its lock
            // competes with the save.
            using (var other = new SqliteConnection("Data Source=" + sv.ProjectsHostServices.Datastore.FileName))
            {
                other.Open();
                using (var read = other.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    // The read runs inside the still-open transaction, so the lock lasts through
                    // the save that follows.
                    new SqliteCommand("Select count(*) From alcPMWP", other, read).ExecuteScalar();
                    Assert.Throws<SqliteException>(() => sv.SaveData(Guid.Empty, wbs.DataSet));
                }
            }
            // Read after the other connection is closed: no work item row was kept, so the failed
            // commit left nothing behind.
            Assert.Empty(Query(sv, "Select * From alcPMWP").Rows);
        }

        [Fact]
        public void DrawingsSheetsAndFoldersLoadWithTheirFiltersAndSave()
        {
            var s = new ProjectSample();
            // Unfiltered, all four drawing rows load.
            Assert.Equal(4, s.Load(DataItem.diDrawings).Rows.Count);
            // DrngId with LoadEmpty still returns that one drawing, while LoadEmpty alone returns
            // no rows.
            Assert.Equal(new List<object> { s.D }, Col(s.Load(DataItem.diDrawings, new DrawingsLoadParams { DrngId = s.D, LoadEmpty = true }), "DRNGGID"));
            Assert.Empty(s.Load(DataItem.diDrawings, new DrawingsLoadParams { LoadEmpty = true }).Rows);
            // OperationMode takes a list of modes; modes 1 and 2 match two titles.
            Assert.Equal(new List<object> { "Ground", "Roof" }, Col(s.Load(DataItem.diDrawings, new DrawingsLoadParams { OperationMode = new[] { 1, 2 } }), "DRNGTitle"));
            Assert.Equal(new List<object> { "Ground", "Model", "Roof" }, Col(s.Load(DataItem.diDrawings, new DrawingsLoadParams { IfcModelId = s.D }), "DRNGTitle"));
            // FieldsToLoad limits the columns to the named ones in the given order; DRNGDoc
            // appears only when SelectAllFields is set.
            DataTable fields = s.Load(DataItem.diDrawings, new DrawingsLoadParams { SkipTreeEx = true, FieldsToLoad = "DRNGGID,DRNGTitle" });
            Assert.Equal(new[] { "DRNGGID", "DRNGTitle" }, fields.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.NotNull(s.Load(DataItem.diDrawings, new DrawingsLoadParams { SelectAllFields = true }).Columns["DRNGDoc"]);
            Assert.Null(s.Load(DataItem.diDrawings).Columns["DRNGDoc"]);

            Assert.Equal(new List<object> { "Ground", "Model", "Roof" }, Col(s.Load(DataItem.diSheets), "SheetTitle"));
            // For sheets the parameter is a drawing id string, here in single quotes; an unquoted
            // unknown id gives no rows rather than an error.
            Assert.Equal(3, s.Load(DataItem.diSheets, "'" + s.D + "'").Rows.Count);
            Assert.Empty(s.Load(DataItem.diSheets, Guid.NewGuid().ToString()).Rows);

            // One parameter entry serves two data items: the drawing load is filtered to S1, and
            // the folder row comes back in the second table.
            DataSet ds = s.Sv.LoadData(Guid.Empty, null, new[] { DataItem.diDrawings, DataItem.diFolders }, null, new object[] { new DrawingsLoadParams { DrngId = s.S1 } });
            ds.Tables[0].Rows[0]["DRNGTitle"] = "Ground floor";
            ds.Tables[0].Rows[0]["ObjPos"] = 5;
            Assert.Equal("Project", ds.Tables[1].Rows[0]["FldrDescr"]);
            ds.Tables[1].Rows[0]["FldrDescr"] = "Plans";
            // The drawing's title and position and the folder's description are saved in one call.
            s.Sv.SaveData(Guid.Empty, ds);
            Assert.Equal("Ground floor", s.Load(DataItem.diDrawings, new DrawingsLoadParams { DrngId = s.S1 }).Rows[0]["DRNGTitle"]);
            // S1's new position 5 is now the largest under D, up from the 3 the branch test sees.
            Assert.Equal(5, s.Ps.GetMaxBranchPos(s.D));
            Assert.Equal("Plans", s.Load(DataItem.diFolders, new DrawingsLoadParams { FolderId = s.Folder }).Rows[0]["FldrDescr"]);

            // After this call a single folder row loads.
            s.Ps.AddFirstFolder(null);
            Assert.Single(s.Load(DataItem.diFolders).Rows);
            s.Ps.DeleteFolder(s.Folder);
            Assert.Empty(s.Load(DataItem.diFolders).Rows);
            // Deleting the folder also clears tree rows of type B001 from alcTMTreesEx.
            Assert.Empty(TestDb.Query(s.Sv, "Select * From alcTMTreesEx Where ObjType = 'B001'").Rows);
        }

        [Fact]
        public void DrawingQueriesReadSheetsTitlesTypesMeasurementsAndTreeBranches()
        {
            var s = new ProjectSample();
            // The row's values joined by commas: four fields chosen by FieldsSpecId=1, the first
            // "Plan", two empty and the last 0.
            Assert.Equal("Plan,,,0", string.Join(",", s.Ps.LoadDrawing(s.D, "FieldsSpecId=1").Rows[0].ItemArray));
            Assert.Equal(1, s.Ps.GetDrawingType(s.D));
            // An unknown id yields type 0, not an exception.
            Assert.Equal(0, s.Ps.GetDrawingType(Guid.NewGuid()));
            Assert.Equal(new List<object> { "Ground", "Model", "Roof" }, Col(s.Ps.LoadSheetsOfDrawing(s.D, "DRNGTitle"), "DRNGTitle"));
            // Sheet titles carry the drawing's title in parentheses; domIgnore applies no mode
            // filter, and domRebarsSheet keeps only Roof.
            Assert.Equal(new List<object> { "Ground (Plan)", "Model (Plan)", "Roof (Plan)" }, Col(s.Ps.LoadDrawingsEx("t", (int)ReturnWhat.dtSheets, DrawingOperationMode.domIgnore), "SheetTitle"));
            Assert.Equal(new List<object> { "Roof (Plan)" }, Col(s.Ps.LoadDrawingsEx("t", (int)ReturnWhat.dtSheets, DrawingOperationMode.domRebarsSheet), "SheetTitle"));
            // dtSheetsInDrawings returns sheet ids, here only S1 for the measurements mode.
            Assert.Equal(new List<object> { s.S1 }, Col(s.Ps.LoadDrawingsEx("t", (int)ReturnWhat.dtSheetsInDrawings, DrawingOperationMode.domMeasurementsSheet), "SheetGID"));
            Assert.Contains(s.D, Col(s.Ps.LoadAllDrawings(), "DRNGGID"));
            Assert.True(s.Ps.DrawingHasMeasurements(s.D));
            Assert.False(s.Ps.DrawingHasMeasurements(s.S1));
            Assert.Equal(3, s.Ps.GetMaxBranchPos(s.D));
            // An unknown parent gives 0 rather than an error.
            Assert.Equal(0, s.Ps.GetMaxBranchPos(Guid.NewGuid()));
            Assert.Equal(new List<object> { s.E1, s.E2 }, Col(s.Load(DataItem.diTreesEx, new TreesLoadParams { ParentId = s.R1 }), "ObjGID", "ObjPos"));
            // An empty TreesLoadParams loads all ten tree rows, while passing none throws, as the
            // next test checks.
            Assert.Equal(10, s.Load(DataItem.diTreesEx, new TreesLoadParams()).Rows.Count);
        }

        [Fact]
        public void SheetsOfABadDrawingIdAndTreesWithoutParametersAreRefused()
        {
            var s = new ProjectSample();
            // Text that is not an id is refused with ArgumentException, unlike the unknown but
            // well-formed id in the drawings test.
            Assert.Throws<ArgumentException>(() => s.Load(DataItem.diSheets, "x' or 1=1 --"));
            Assert.ThrowsAny<Exception>(() => s.Load(DataItem.diTreesEx));
        }

        [Fact]
        public void MeasurementsAreSavedWithTheirTreeRowsAndLoadedByEachFilter()
        {
            var s = new ProjectSample();
            Func<MsrmntsLoadParams, List<object>> twoD = p => Col(s.Load(DataItem.diMsrmnts2d, p), "MSRMNTDescr");
            // With no parameters the 2d load also returns the rebar measurement; any
            // MsrmntsLoadParams, even an empty one, leaves it to diMsrmntsRebars.
            Assert.Equal(new List<object> { "Rebars", "Slab", "Slab edge" }, Col(s.Load(DataItem.diMsrmnts2d), "MSRMNTDescr"));
            Assert.Equal(new List<object> { "Slab", "Slab edge" }, twoD(new MsrmntsLoadParams()));
            Assert.Equal(new List<object> { "Rebars" }, Col(s.Load(DataItem.diMsrmntsRebars, new MsrmntsLoadParams()), "MSRMNTDescr"));
            Assert.Equal(new List<object> { "Slab" }, twoD(new MsrmntsLoadParams { WPId = s.W1 }));
            // Here LoadEmpty wins over MsrmntId and returns nothing, unlike DrngId with drawings.
            Assert.Empty(twoD(new MsrmntsLoadParams { LoadEmpty = true, MsrmntId = s.M1 }));
            // With both ids set, the result is the single measurement under that root.
            Assert.Equal(new List<object> { "Slab edge" }, twoD(new MsrmntsLoadParams { MsrmntId = s.M1C, RootMsrmntId = s.M1 }));
            Assert.Equal(new List<object> { "Slab", "Slab edge" }, twoD(new MsrmntsLoadParams { RootMsrmntId = s.M1 }));
            Assert.Equal(new List<object> { "Slab edge" }, twoD(new MsrmntsLoadParams { MsrmntType = new[] { (int)MSRMNT.rt2DLine } }));
            // M1C is the child of M1, so RootMsrmntId and ParentId both reach it.
            Assert.Equal(new List<object> { "Slab edge" }, twoD(new MsrmntsLoadParams { ParentId = s.M1 }));
            Assert.Equal(2, s.Load(DataItem.diMsrmnts2d, new MsrmntsLoadParams { FieldsToLoad = "MSRMNTGID,ObjPos" }).Columns.Count);

            // One parameter object per data item, neither filtered by id.
            DataSet ds = s.Sv.LoadData(Guid.Empty, null, new[] { DataItem.diMsrmnts2d, DataItem.diMsrmntsRebars }, null, new object[] { new MsrmntsLoadParams(), new MsrmntsLoadParams() });
            DataRow edge = ds.Tables[0].Select("MSRMNTGID = '" + s.M1C + "'")[0];
            edge["MSRMNTDescr"] = "Slab border";
            // The edge measurement is renamed, moved under S1 and reordered, and the rebar
            // measurement is deleted, all in one save.
            edge["ObjParentGID"] = s.S1;
            edge["ObjPos"] = 2;
            ds.Tables[1].Rows[0].Delete();
            s.Sv.SaveData(Guid.Empty, ds);
            // Tree rows under S1 are joined to measurements by id, so the list shows the
            // measurements now hung under S1.
            Assert.Equal(new List<object> { "Slab", "Slab border" }, Col(s.Load(DataItem.diTreesEx, new TreesLoadParams { ParentId = s.S1 }).AsEnumerable()
                .Join(s.Load(DataItem.diMsrmnts2d).AsEnumerable(), t => t["ObjGID"], m => m["MSRMNTGID"], (t, m) => m).CopyToDataTable(), "MSRMNTDescr"));
            Assert.Empty(s.Load(DataItem.diMsrmntsRebars, new MsrmntsLoadParams()).Rows);
            // The deleted rebar measurement leaves no tree row behind.
            Assert.Empty(TestDb.Query(s.Sv, "Select * From alcTMTreesEx Where ObjGID = '" + s.R1 + "'").Rows);
        }

        [Fact]
        public void MeasurementDetailsLoadByMeasurementWorkItemSheetAndModel()
        {
            var s = new ProjectSample();
            // Row count for one data item and parameter object; null passes no parameters.
            Func<DataItem, object, int> count = (item, p) => s.Load(item, p).Rows.Count;
            // diMeasurementWPs: no parameters gives 2 links, M1 gives 1, LoadEmpty gives 0, and
            // type " 2 " with M1C gives 0.
            Assert.Equal(new[] { 2, 1, 0, 0 }, new object[] { null, new WBSMsrmntsLoadParams { MsrmntId = s.M1 }, new WBSMsrmntsLoadParams { LoadEmpty = true },
                new WBSMsrmntsLoadParams { MsrmntTypes = " 2 ", MsrmntId = s.M1C } }.Select(p => count(DataItem.diMeasurementWPs, p)));
            // MsrmntFields adds measurement columns, here MSRMNTDescr, to the link rows.
            Assert.Equal("Slab", s.Load(DataItem.diMeasurementWPs, new WBSMsrmntsLoadParams { MsrmntFields = "MSRMNTDescr", MsrmntTypes = "2" }).Rows[0]["MSRMNTDescr"]);
            Assert.Equal(new[] { 0, 1 }, new[] { new WBSMsrmntsLoadParams { MsrmntFields = "MSRMNTDescr", LoadEmpty = true }, new WBSMsrmntsLoadParams { MsrmntFields = "MSRMNTDescr", MsrmntId = s.M1C } }
                .Select(p => count(DataItem.diMeasurementWPs, p)));
            Assert.Equal(new List<object> { s.M1C }, Col(s.Load(DataItem.diWPMeasurements, s.W2), "MSRMNTGID"));
            // String parameters are NAME=id pairs joined by semicolons; w2 pairs an empty WPGID
            // with M1.
            string wp1 = "WPGID=" + s.W1, m1c = "MSRMNTGID=" + s.M1C, w2 = "WPGID=" + Guid.Empty + ";MSRMNTGID=" + s.M1;
            // Instance counts: 3 for all, 2 for M1 or W1, 1 for M1C; the empty WPGID in w2 still
            // leaves M1's 2.
            Assert.Equal(new[] { 3, 2, 2, 1, 2 }, new object[] { null, s.M1, wp1, m1c, w2 }.Select(p => count(DataItem.diMeasurementInstances, p)));
            Assert.Equal(new[] { 1, 1, 1, 0 }, new object[] { null, s.M1, wp1, m1c }.Select(p => count(DataItem.diMeasurementInstancesWPs, p)));
            // A bare id and MSRMNTGID=M1 give the same A1 row, and adding WPGID=W2 picks B2
            // instead.
            Assert.Equal(new List<object> { "A1" }, Col(s.Load(DataItem.diMeasurementFigureAnalysis, s.M1.ToString()), "MFADrawingHandle"));
            Assert.Equal(new List<object> { "B2" }, Col(s.Load(DataItem.diMeasurementFigureAnalysis, "WPGID=" + s.W2 + ";MSRMNTGID=" + s.M1), "MFADrawingHandle"));
            Assert.Equal(new List<object> { "A1" }, Col(s.Load(DataItem.diMeasurementFigureAnalysis, "MSRMNTGID=" + s.M1), "MFADrawingHandle"));
            // Rebar elements: 2 for all, 0 for LoadEmpty, 2 by R1 or with R1 as root, 2 on sheet
            // S2 and none on S1.
            Assert.Equal(new[] { 2, 0, 2, 2, 0, 2 }, new object[] { null, new RebarElmntsLoadParams { LoadEmpty = true }, new RebarElmntsLoadParams { MsrmntId = s.R1 },
                new RebarElmntsLoadParams { SheetId = s.S2 }, new RebarElmntsLoadParams { SheetId = s.S1 }, new RebarElmntsLoadParams { RootMsrmntId = s.R1 } }
                .Select(p => count(DataItem.diMsrmntRebarElements, p)));
            Assert.Equal(new List<object> { "Rebars", "Rebars" }, Col(s.Ps.GetSheetRebarElements(s.S2), "MSRMNTDescr"));
            Assert.Equal(new List<object> { "H", "W" }, Col(s.Load(DataItem.diMsrmntParams), "MPCode"));
            // LoadChildren with M1C returns H only; formulae work the same way, F and G for M1 and
            // G for M1C.
            Assert.Equal(new List<object> { "H" }, Col(s.Load(DataItem.diMsrmntParams, new MsrmntParamsFormulaeLoadParams { MsrmntId = s.M1C, LoadChildren = true }), "MPCode"));
            Assert.Equal(new List<object> { "F", "G" }, Col(s.Load(DataItem.diMsrmntFormulae, new MsrmntParamsFormulaeLoadParams { MsrmntId = s.M1 }), "MFCode"));
            Assert.Equal(new List<object> { "G" }, Col(s.Load(DataItem.diMsrmntFormulae, new MsrmntParamsFormulaeLoadParams { MsrmntId = s.M1C, LoadChildren = true }), "MFCode"));

            Assert.Equal(new[] { 1, 1, 0 }, new object[] { null, new MsrmntsLoadParams { ModelId = s.V1 }, new MsrmntsLoadParams { ModelId = Guid.NewGuid() } }
                .Select(p => count(DataItem.diIfcMsrmnts, p)));
            Assert.Equal("Walls", s.Load(DataItem.diIfcMsrmnt, new MsrmntsLoadParams { MsrmntId = s.Ifc }).Rows[0]["IfcMsrmntDescr"]);
            // Model versions load by model, but none belong to measurement M1.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { new IfcModelVersionsLoadParams(), new IfcModelVersionsLoadParams { ModelId = s.V1 }, new IfcModelVersionsLoadParams { MsrmntId = s.M1 } }
                .Select(p => count(DataItem.diIfcMsrmntVersions, p)));
        }

        /// <summary>How many rows of the project's tables name the id, in any column.</summary>
        static int Rows(ProjectSample s, Guid id)
        {
            int n = 0;
            // Reads every listed project table in full; a row counts once however many of its
            // columns hold the id, and matching compares boxed values with Equals.
            foreach (DBTable t in ProjectsService.DBProjectInfo.DBTables)
                foreach (DataRow r in TestDb.Query(s.Sv, "Select * From " + t.TblName).Rows)
                    n += r.ItemArray.Contains(id) ? 1 : 0;
            return n;
        }

        [Fact]
        public void DeletingASheetRemovesItsMeasurementsAndAllThatHangsFromThemOnly()
        {
            var s = new ProjectSample();
            // Total for S2's sheet, its rebar measurement and its element, taken before any
            // delete, to show the first delete leaves them alone.
            int before = Rows(s, s.S2) + Rows(s, s.R1) + Rows(s, s.E1);
            s.Ps.DeleteSheet(Guid.Empty, s.S1, null, null);
            // Deleting S1 clears the sheet and both of its measurements, parent and child, from
            // every table.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { s.S1, s.M1, s.M1C }.Select(id => Rows(s, id)));
            Assert.Equal(before, Rows(s, s.S2) + Rows(s, s.R1) + Rows(s, s.E1));
            Assert.Equal(new List<object> { "Model", "Roof" }, Col(s.Load(DataItem.diSheets), "SheetTitle"));

            s.Ps.DeleteSheet(Guid.Empty, s.S2, null, null);
            // Deleting S2 removes its rebar measurement R1 and both elements E1 and E2.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { s.S2, s.R1, s.E1, s.E2 }.Select(id => Rows(s, id)));
            // Only D and V1 remain of the four drawings once both sheets are gone.
            Assert.Equal(new List<object> { s.D, s.V1 }, Col(s.Load(DataItem.diDrawings), "DRNGGID", "ObjPos"));
        }

        [Fact]
        public void WorkItemQuantitiesSum2dLinksAndRebarElementsPerItem()
        {
            var s = new ProjectSample();
            // 2d quantities per work item are W1 5 and W2 2, and W3 has none.
            Assert.Equal(new Dictionary<Guid, double> { { s.W1, 5 }, { s.W2, 2 } }, Sums(s.Load(DataItem.diMsrmnt2dWBS), "WPGID", "Qnt"));
            // Filtering to W2 and the empty Guid keeps only W2, since the empty id matches
            // nothing.
            Assert.Equal(new Dictionary<Guid, double> { { s.W2, 2 } }, Sums(s.Load(DataItem.diMsrmnt2dWBS, new WBSItems { WorkItems = { s.W2, Guid.Empty } }), "WPGID", "Qnt"));
            Assert.Equal(new Dictionary<Guid, double> { { s.W1, 3 }, { s.W3, 4 } }, Sums(s.Load(DataItem.diMsrmntRebarElmntsWBS), "MREWBSId", "Qnt"));
            Assert.Equal(new Dictionary<Guid, double> { { s.W1, 3 }, { s.W3, 4 } }, Sums(s.Load(DataItem.diWBSRebars), "WBSId", "Weight"));
            // Values combine 2d and rebar totals: W1 is 5 + 3 = 8, W2 only its 2d 2, and W3 only
            // its rebar 4.
            Assert.Equal(new Dictionary<Guid, double> { { s.W1, 8 }, { s.W2, 2 }, { s.W3, 4 } }, Sums(s.Load(DataItem.diWBSMsrmntValues), "Id", "Value"));

            DataTable wbs = s.Load(DataItem.diWBS);
            // The column is read-only yet the update still fills it, so the update writes past
            // that flag.
            wbs.Columns.Add("Qnt", typeof(double)).ReadOnly = true;
            s.Ps.SaveProjectTables(Guid.Empty, s.Ps.LoadProjectTables(Guid.Empty, s.P, Guid.NewGuid(), null), null, null);
            s.Ps.SetProjGID(s.P);
            s.Ps.UpdateWBSMeasurementQnts(wbs);
            // Qnt takes only the 2d sums, so W3, which has only a rebar quantity, stays DBNull.
            Assert.Equal(new object[] { 5.0, 2.0, DBNull.Value }, new[] { s.W1, s.W2, s.W3 }.Select(w => wbs.Select("WPGID = '" + w + "'")[0]["Qnt"]));
        }
    }
}
