/*
 * Integration tests for the library database, run on fresh files from TestDb. They cover the
 * default content of a new library, saving and reloading each library table, and load parameters
 * that filter shapes, links and document specs. They also cover the shared LibData cache and its
 * notifications, plus export, import, clearing and spreadsheet updates of library items. Rows are
 * added to tables from LoadData and written with SaveData. Several checks reload through a newly
 * opened Services, so results come from the file rather than from the DataSet in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using HostServices;
using ILStandardLIB;
using Xunit;

namespace HostServices.Tests
{
    public class DefaultLibraryTests
    {
        [Fact]
        public void NewLibraryIsFilledWithTheEnglishDefaultDataAndSaysSo()
        {
            // The client is registered before the file is opened so it sees the notification sent
            // when default data is written; it is removed in finally because the notifications
            // manager is shared.
            var client = new RecordingClient();
            Notifications.NotificationsManager.AddNotificationClient(client);
            try
            {
                Services sv = TestDb.Open(TestDb.NewFile());
                // With no codes or parameters, one table comes back per requested item in the
                // order given: unit aliases first, then parameters.
                DataSet ds = sv.LoadData(Guid.Empty, null, new[] { DataItem.diUnitAliases, DataItem.diParameters }, null, null);

                // The defaults include the m2 alias written with a superscript and the English
                // parameter name Width.
                Assert.Contains(ds.Tables[0].Rows.Cast<DataRow>(), r => r["Unit"].ToString() == "m2" && r["UnitAlias"].ToString() == "m²");
                Assert.Contains(ds.Tables[1].Rows.Cast<DataRow>(), r => r["MPDescr"].ToString() == "Width");
                Assert.Contains("ltcDefaultDataLoaded", client.Received);
            }
            finally
            {
                Notifications.NotificationsManager.RemoveNotificationClient(client);
            }
        }
    }
}

namespace HostServices.Tests
{
    public class LibraryItemsTests
    {
        /// <summary>
        /// Every library item the services load and save; the round-trip test loads them all in one
        /// call.
        /// </summary>
        static readonly DataItem[] AllItems = { DataItem.diParameters, DataItem.diCustomMeasurements, DataItem.diUnitAliases, DataItem.diShapes, DataItem.diShapeParams,
            DataItem.diShapeFormulae, DataItem.diShapesInStrctrlElmnts, DataItem.diStrctrlElmnts, DataItem.diRebarTypes, DataItem.diRebarSizes, DataItem.diDocSpecs };

        /// <summary>
        /// Deleted rows are skipped, since reading a column of a deleted DataRow throws and such
        /// rows are no longer part of the data.
        /// </summary>
        static bool Has(DataSet ds, string table, string col, object value)
        {
            return ds.Tables[table].Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Deleted && Equals(r[col], value));
        }

        [Fact]
        public void EveryLibraryItemIsInsertedUpdatedWithItsKeyAndDeletedThroughServices()
        {
            string file = TestDb.NewFile();
            Services sv = TestDb.Open(file);
            Guid shp = Guid.NewGuid(), se = Guid.NewGuid();
            // table, key column, first key, changed key
            var keys = new[]
            {
                new object[] { "alcLIBMeasurementsParams", "MPNo", 10, 11 },
                new object[] { "alcLIBMeasurements", "MSRMNTGID", Guid.NewGuid(), Guid.NewGuid() },
                new object[] { "alcLIBUnitAliases", "UnitType", 10, 11 },
                new object[] { "alcLIBShapes", "ShpId", shp, Guid.NewGuid() },
                new object[] { "alcLIBShapeParams", "SPId", Guid.NewGuid(), Guid.NewGuid() },
                new object[] { "alcLIBShapeFormulae", "SFId", Guid.NewGuid(), Guid.NewGuid() },
                new object[] { "alcLIBShapesInStrctrlElmnts", "SEId", se, Guid.NewGuid() },
                new object[] { "alcLIBStrctrlElmnts", "SEId", se, Guid.NewGuid() },
                new object[] { "alcLIBRebarTypes", "RTId", Guid.NewGuid(), Guid.NewGuid() },
                new object[] { "alcLIBRebarSizes", "RSCode", "R10", "R12" },
                new object[] { "alcLIBDocSpecs", "DSDescription", "Rebar table", "Rebar schedule" },
            };
            DataSet ds = sv.LoadData(Guid.Empty, null, AllItems, null, null);
            // Each table gets one row holding only its first key.
            foreach (object[] k in keys)
                TestDb.Row(ds.Tables[(string)k[0]], k[1], k[2]);
            // The link row points at the shape added above and the doc spec gets a DSCode, both
            // set before saving.
            ds.Tables["alcLIBShapesInStrctrlElmnts"].Rows[0]["ShpId"] = shp;
            ds.Tables["alcLIBDocSpecs"].Rows[0]["DSCode"] = "RebarTableSpec";
            sv.SaveData(Guid.Empty, ds);

            // Reading through a newly opened Services shows the rows reached the file.
            ds = TestDb.Open(file).LoadData(Guid.Empty, null, AllItems, null, null);
            Assert.All(keys, k => Assert.True(Has(ds, (string)k[0], (string)k[1], k[2]), (string)k[0]));
            // The key column itself is changed, so the save must update the stored row in place:
            // afterwards the new key must be present and the old one gone.
            foreach (object[] k in keys)
                ds.Tables[(string)k[0]].Select().First(r => Equals(r[(string)k[1]], k[2]))[(string)k[1]] = k[3];
            Services again = TestDb.Open(file);
            // Saved through yet another Services instance than the one that loaded the rows, so
            // the update cannot rely on state kept by the loader.
            again.SaveData(Guid.Empty, ds);

            ds = again.LoadData(Guid.Empty, null, AllItems, null, null);
            Assert.All(keys, k => Assert.True(Has(ds, (string)k[0], (string)k[1], k[3]) && !Has(ds, (string)k[0], (string)k[1], k[2]), (string)k[0]));
            // Each changed row is deleted and the deletion saved; none of the keys may remain.
            foreach (object[] k in keys)
                ds.Tables[(string)k[0]].Select().First(r => Equals(r[(string)k[1]], k[3])).Delete();
            again.SaveData(Guid.Empty, ds);

            ds = TestDb.Open(file).LoadData(Guid.Empty, null, AllItems, null, null);
            Assert.All(keys, k => Assert.False(Has(ds, (string)k[0], (string)k[1], k[3]), (string)k[0]));
            // Four rows remain in alcLIBUnitAliases, the ones the new library had before the test.
            Assert.Equal(4, ds.Tables["alcLIBUnitAliases"].Rows.Count);
        }

        /// <summary>
        /// Loads one item with one parameter object and returns its only table; a null prms still
        /// goes in as a one-element array.
        /// </summary>
        static DataTable Load(Services sv, DataItem item, object prms)
        {
            return sv.LoadData(Guid.Empty, null, new[] { item }, null, new[] { prms }).Tables[0];
        }

        [Fact]
        public void LoadFiltersSelectShapesLinksAndDocSpecs()
        {
            Services sv = TestDb.Open(TestDb.NewFile());
            // Two shapes, each with one parameter and one formula, linked to elements e1 and e2,
            // plus two doc specs with different codes.
            Guid s1 = Guid.NewGuid(), s2 = Guid.NewGuid(), e1 = Guid.NewGuid(), e2 = Guid.NewGuid(), d1 = Guid.NewGuid();
            DataSet ds = sv.LoadData(Guid.Empty, null, new[] { DataItem.diShapes, DataItem.diShapeParams, DataItem.diShapeFormulae, DataItem.diShapesInStrctrlElmnts, DataItem.diDocSpecs }, null, null);
            foreach (Guid s in new[] { s1, s2 })
            {
                TestDb.Row(ds.Tables[0], "ShpId", s, "ShpCode", "C");
                TestDb.Row(ds.Tables[1], "SPId", Guid.NewGuid(), "SPShpId", s);
                TestDb.Row(ds.Tables[2], "SFId", Guid.NewGuid(), "SFShpId", s);
            }
            TestDb.Row(ds.Tables[3], "SEId", e1, "ShpId", s1);
            TestDb.Row(ds.Tables[3], "SEId", e2, "ShpId", s2);
            TestDb.Row(ds.Tables[4], "DSId", d1, "DSCode", "RebarTableSpec", "DSDescription", "one");
            TestDb.Row(ds.Tables[4], "DSId", Guid.NewGuid(), "DSCode", "Msrmnts2dTableSpec", "DSDescription", "two");
            sv.SaveData(Guid.Empty, ds);

            // ShapeIds limits shapes, parameters and formulae to the listed shapes, and an empty
            // ShapesParams loads both shapes.
            var only1 = new ShapesParams { ShapeIds = new List<Guid> { s1 } };
            Assert.Equal(new object[] { s1, s1, s1 }, new[] { Load(sv, DataItem.diShapes, only1).Rows[0]["ShpId"], Load(sv, DataItem.diShapeParams, only1).Rows[0]["SPShpId"],
                Load(sv, DataItem.diShapeFormulae, only1).Rows[0]["SFShpId"] });
            Assert.Equal(1, Load(sv, DataItem.diShapeParams, only1).Rows.Count);
            Assert.Equal(2, Load(sv, DataItem.diShapes, new ShapesParams()).Rows.Count);
            // SEId takes precedence over ShapeIds: asking for e2 with shape s1 still returns e2's
            // link, while ShapeIds alone returns s1's link, which is e1's.
            Assert.Equal(e2, Load(sv, DataItem.diShapesInStrctrlElmnts, new ShapesInStrctrlElmntsLoadParams { SEId = e2, ShapeIds = new List<Guid> { s1 } }).Rows.Cast<DataRow>().Single()["SEId"]);
            Assert.Equal(e1, Load(sv, DataItem.diShapesInStrctrlElmnts, new ShapesInStrctrlElmntsLoadParams { ShapeIds = new List<Guid> { s1 } }).Rows.Cast<DataRow>().Single()["SEId"]);

            // LoadEmpty yields no rows even with an Id. An Id outranks a Code, so d1 with the
            // other code still returns "one". FieldsToLoad narrows the columns to the two named.
            Assert.Empty(Load(sv, DataItem.diDocSpecs, new DocSpecsParams { LoadEmpty = true, Id = d1 }).Rows);
            Assert.Equal("one", Load(sv, DataItem.diDocSpecs, new DocSpecsParams { Id = d1, Code = "Msrmnts2dTableSpec" }).Rows.Cast<DataRow>().Single()["DSDescription"]);
            DataTable byCode = Load(sv, DataItem.diDocSpecs, new DocSpecsParams { Code = "Msrmnts2dTableSpec", FieldsToLoad = "DSId,DSDescription" });
            Assert.Equal("two", byCode.Rows.Cast<DataRow>().Single()["DSDescription"]);
            Assert.Equal(2, byCode.Columns.Count);
            // A field list carrying a second statement, or ending in a comma, is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Load(sv, DataItem.diDocSpecs, new DocSpecsParams { FieldsToLoad = "DSId; Delete From alcLIBShapes" }));
            Assert.Throws<ArgumentException>(() => Load(sv, DataItem.diDocSpecs, new DocSpecsParams { FieldsToLoad = "DSId," }));
        }

        [Fact]
        public void SavedCustomMeasurementsBecomeVisibleAndOnlyVisibleOnesLoadWhenAsked()
        {
            Services sv = TestDb.Open(TestDb.NewFile());
            Guid saved = Guid.NewGuid(), hidden = Guid.NewGuid();
            DataTable dt = Load(sv, DataItem.diCustomMeasurements, null);
            // Saved with MSRMNTIsVisible 0, the row is expected to be stored as visible, while the
            // row inserted by plain SQL keeps 0. VisibleOnly then returns only the saved row;
            // without it both rows load.
            TestDb.Row(dt, "MSRMNTGID", saved, "MSRMNTDescr", "saved", "MSRMNTIsVisible", 0);
            sv.SaveData(Guid.Empty, dt.DataSet);
            sv.LibHostServices.Datastore.ExecScript(string.Format("Insert Into alcLIBMeasurements (MSRMNTGID, MSRMNTIsVisible) Values ('{0}', 0)", hidden));

            Assert.Equal(saved, Load(sv, DataItem.diCustomMeasurements, new CustomMsrmntsParams { VisibleOnly = true }).Rows.Cast<DataRow>().Single()["MSRMNTGID"]);
            Assert.Equal(2, Load(sv, DataItem.diCustomMeasurements, new CustomMsrmntsParams()).Rows.Count);
        }
    }
}

namespace HostServices.Tests
{
    public class LibDataTests
    {
        /// <summary>
        /// One parameter row in the XML form kept in MSRMNTParams: code W, a description, value 0.3
        /// and GetValueInDrawing 1.
        /// </summary>
        const string ParamsXml = "<DocumentElement><MSRMNTParams><Code>W</Code><Descr>Wall width</Descr><Value>0.3</Value><GetValueInDrawing>1</GetValueInDrawing></MSRMNTParams></DocumentElement>";

        [Fact]
        public void SharedLibraryCachesItsTablesUntilALibraryClearNotification()
        {
            string file = TestDb.NewFile();
            Services sv = TestDb.Open(file);
            // LibData keeps one shared instance, so it is cleared before and after the test to
            // keep other tests from seeing this file's tables.
            LibData.ClearLib();
            try
            {
                LibData lib = LibData.GetLib(sv.ExnDataStores.Lib);
                // Once an instance exists, GetLib returns it whatever spec is passed, and the
                // notifications manager hands out the same instance for AskLibData.
                Assert.Same(lib, LibData.GetLib(new DatastoreSpec { Filename = "elsewhere.db" }));
                Assert.Same(lib, Notifications.NotificationsManager.GetData(new LibraryNotificationMessage(LibraryNotificationCode.AskLibData, null)));
                Assert.Equal("m³", lib.BaseToDisplayUnit["m3"]);

                // The cached table still shows m³ after the database changes; only after
                // lncClearTables is sent does BaseToDisplayUnit reread and give "cu m".
                sv.LibHostServices.Datastore.ExecScript("Update alcLIBUnitAliases Set UnitAlias = 'cu m' Where Unit = 'm3'");
                Assert.Equal("m³", lib.UnitAliases.Select("Unit = 'm3'")[0]["UnitAlias"]);
                Notifications.NotificationsManager.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.lncClearTables, null));
                Assert.Equal("cu m", lib.BaseToDisplayUnit["m3"]);

                // ClearLib drops the shared instance, so the next GetLib builds a new one.
                LibData.ClearLib();
                Assert.NotSame(lib, LibData.GetLib(sv.ExnDataStores.Lib));
            }
            finally
            {
                LibData.ClearLib();
            }
        }

        [Fact]
        public void CustomMeasurementTablesParamsHelpAndTableSpecsComeFromTheLibrary()
        {
            Services sv = TestDb.Open(TestDb.NewFile());
            Guid cm = Guid.NewGuid();
            DataSet ds = sv.LoadData(Guid.Empty, null, new[] { DataItem.diCustomMeasurements, DataItem.diDocSpecs }, null, null);
            TestDb.Row(ds.Tables[0], "MSRMNTGID", cm, "MSRMNTParams", ParamsXml,
                "MSRMNTFuncs", "<DocumentElement><MSRMNTFuncs><Descr>Area</Descr><Func>W*2</Func></MSRMNTFuncs></DocumentElement>");
            TestDb.Row(ds.Tables[1], "DSId", Guid.NewGuid(), "DSCode", LibData.RebarTableSpec, "DSDescription", "Rebars");
            TestDb.Row(ds.Tables[1], "DSId", Guid.NewGuid(), "DSCode", LibData.Msrmnts2dTableSpec, "DSDescription", "2D");
            sv.SaveData(Guid.Empty, ds);
            var lib = new LibData(sv.ExnDataStores.Lib);

            // Reads the named XML column of the measurement with that id. The stored row comes
            // back as W, Wall width, 0.3, 1, and a new row defaults GetValueInDrawing to 0.
            DataTable stored = lib.CustomMeasurementTable(cm.ToString(), "MSRMNTParams", "");
            Assert.Equal("W Wall width 0.3 1", string.Join(" ", stored.Rows[0].ItemArray));
            Assert.Equal(0, stored.NewRow()[LibData.GetValueInDrawing]);
            Assert.Equal("W*2", lib.CustomMeasurementTable(cm.ToString(), "MSRMNTFuncs", "").Rows[0]["Func"]);
            // For an id not in the library the XML passed in is parsed instead, and with empty XML
            // the table has no rows.
            Assert.Equal("Wall width", lib.CustomMeasurementTable(Guid.NewGuid().ToString(), "MSRMNTParams", ParamsXml).Rows[0]["Descr"]);
            Assert.Empty(lib.CustomMeasurementTable(Guid.NewGuid().ToString(), "MSRMNTParams", "").Rows);

            // Help starts with R/RL/RR, then P1 to P3, then the custom measurement's own
            // parameters such as W when its id is given. Type 2 adds L/LL/LR and A/AL/AR after R.
            Assert.Equal("R/RL/RR : Result\nP1 : Width\nP2 : Height\nP3 : Depth\nW : Wall width", lib.GetParamsHelp(1, cm.ToString()));
            Assert.StartsWith("R/RL/RR : Result\nL/LL/LR : Length\nA/AL/AR : Area\nP1", lib.GetParamsHelp(2, ""));
            Assert.EndsWith("P3 : Depth", lib.GetParamsHelp(2, ""));

            // Each spec table holds only the rows of its DSCode, and the rebar specs carry three
            // columns.
            Assert.Equal("Rebars", lib.RebarTablesSpecs.Rows.Cast<DataRow>().Single()["DSDescription"]);
            Assert.Equal("2D", lib.Msrmnt2dTablesSpecs.Rows.Cast<DataRow>().Single()["DSDescription"]);
            Assert.Equal(3, lib.RebarTablesSpecs.Columns.Count);
        }
    }
}

namespace HostServices.Tests
{
    public class LibraryImportTests
    {
        /// <summary>
        /// The order matters: AddShapes and the checks index the loaded tables as shapes,
        /// parameters, formulae, links and elements.
        /// </summary>
        static readonly DataItem[] ShapeItems = { DataItem.diShapes, DataItem.diShapeParams, DataItem.diShapeFormulae, DataItem.diShapesInStrctrlElmnts, DataItem.diStrctrlElmnts };

        /// <summary>Adds shapes with a parameter and a formula each, linked to the given elements, which are added too.</summary>
        static void AddShapes(Services sv, Guid[] shapes, string[] codes, Guid[] elements)
        {
            DataSet ds = sv.LoadData(Guid.Empty, null, ShapeItems, null, null);
            // The i-th shape gets codes[i] and is linked to elements[i], so all three arrays must
            // have the same length.
            for (int i = 0; i < shapes.Length; i++)
            {
                TestDb.Row(ds.Tables[0], "ShpId", shapes[i], "ShpCode", codes[i], "ShpDescr", "shape " + codes[i]);
                TestDb.Row(ds.Tables[1], "SPId", Guid.NewGuid(), "SPShpId", shapes[i]);
                TestDb.Row(ds.Tables[2], "SFId", Guid.NewGuid(), "SFShpId", shapes[i]);
                TestDb.Row(ds.Tables[3], "SEId", elements[i], "ShpId", shapes[i]);
                TestDb.Row(ds.Tables[4], "SEId", elements[i]);
            }
            sv.SaveData(Guid.Empty, ds);
        }

        [Fact]
        public void SelectedItemsAreExportedImportedIntoAnotherLibraryAndCleared()
        {
            Guid cm = Guid.NewGuid(), shape = Guid.NewGuid();
            Services a = TestDb.Open(TestDb.NewFile()), b = TestDb.Open(TestDb.NewFile());
            // Library a gets a shape, a custom measurement cm, parameter 5, a rebar size and a doc
            // spec. Library b already holds cm under a different description.
            AddShapes(a, new[] { shape }, new[] { "S1" }, new[] { Guid.NewGuid() });
            DataSet ds = a.LoadData(Guid.Empty, null, new[] { DataItem.diCustomMeasurements, DataItem.diParameters, DataItem.diRebarSizes, DataItem.diDocSpecs }, null, null);
            TestDb.Row(ds.Tables[0], "MSRMNTGID", cm, "MSRMNTDescr", "from a");
            TestDb.Row(ds.Tables[1], "MPNo", 5, "MPDescr", "Extra");
            TestDb.Row(ds.Tables[2], "RSCode", "R8");
            TestDb.Row(ds.Tables[3], "DSId", Guid.NewGuid(), "DSCode", "X", "DSDescription", "spec");
            a.SaveData(Guid.Empty, ds);
            ds = b.LoadData(Guid.Empty, null, new[] { DataItem.diCustomMeasurements }, null, null);
            TestDb.Row(ds.Tables[0], "MSRMNTGID", cm, "MSRMNTDescr", "from b");
            b.SaveData(Guid.Empty, ds);

            // Built on no data, LibItems lists every main library table; the list must match
            // DBTablesSet.MainLibTables.
            List<LibItem> all = new LibItems(null, true).Items.ToList();
            Assert.Equal(DBTablesSet.MainLibTables.OrderBy(t => t), all.Select(i => i.Item).OrderBy(t => t));
            string xml = TestDb.NewFile() + ".xml";
            // Export takes library a's items, limited to the given shape ids. WriteSchema keeps
            // the schema in the XML so ReadXml rebuilds the same tables.
            new LibDataExport().Export(a.ExnDataStores.Lib, all, new List<Guid> { shape }).WriteXml(xml, XmlWriteMode.WriteSchema);
            var exported = new DataSet();
            exported.ReadXml(xml);
            // Built on the exported data, LibItems is expected to list 6 items.
            List<LibItem> present = new LibItems(exported, true).Items.ToList();
            Assert.Equal(6, present.Count);
            var client = new RecordingClient();
            Notifications.NotificationsManager.AddNotificationClient(client);
            try
            {
                new LibDataImport().Import(b.ExnDataStores.Lib, present, exported);
            }
            finally
            {
                Notifications.NotificationsManager.RemoveNotificationClient(client);
            }

            // Import is expected to send a Refresh notification, which the client records.
            Assert.Contains("Refresh", client.Received);
            ds = b.LoadData(Guid.Empty, null, new[] { DataItem.diCustomMeasurements, DataItem.diParameters, DataItem.diRebarSizes, DataItem.diDocSpecs, DataItem.diUnitAliases }, null, null);
            // b ends with both descriptions while cm keeps "from b", so the measurement from a is
            // added beside b's row instead of overwriting it.
            Assert.Equal(new[] { "from a", "from b" }, ds.Tables[0].Select("", "MSRMNTDescr").Select(r => r["MSRMNTDescr"].ToString()));
            Assert.Equal("from b", ds.Tables[0].Select("MSRMNTGID = '" + cm + "'").Single()["MSRMNTDescr"]);
            // Parameters 1 to 3 were already in b and 5 is imported. b gains one rebar size and
            // one doc spec, and keeps its 4 unit aliases.
            Assert.Equal(new[] { 1, 2, 3, 5 }, ds.Tables[1].Select("", "MPNo").Select(r => (int)r["MPNo"]));
            Assert.Equal(new[] { 1, 1, 4 }, new[] { ds.Tables[2].Rows.Count, ds.Tables[3].Rows.Count, ds.Tables[4].Rows.Count });
            DataSet shapes = b.LoadData(Guid.Empty, null, ShapeItems, null, null);
            Assert.All(shapes.Tables.Cast<DataTable>(), t => Assert.Equal(1, t.Rows.Count));

            // Clearing the shapes item empties all five shape-related tables but leaves both
            // custom measurements.
            new LibDataClear().Clear(b.LibHostServices.Datastore, present.Where(i => i.Item == DBTbl.alcLIBShapes).ToList());
            Assert.All(b.LoadData(Guid.Empty, null, ShapeItems, null, null).Tables.Cast<DataTable>(), t => Assert.Empty(t.Rows));
            Assert.Equal(2, b.LoadData(Guid.Empty, null, new[] { DataItem.diCustomMeasurements }, null, null).Tables[0].Rows.Count);
        }

        [Fact]
        public void ShapeDescriptionsAreReplacedFromTheSpreadsheetUntilTheFirstRowWithNoId()
        {
            // Fixed ids so that rows of the shapes.xlsx sheet in the test data folder can refer to
            // these shapes.
            Guid a = new Guid("11111111-1111-1111-1111-111111111111"), b = new Guid("22222222-2222-2222-2222-222222222222"), d = new Guid("44444444-4444-4444-4444-444444444444");
            string file = TestDb.NewFile();
            AddShapes(TestDb.Open(file), new[] { a, b, d }, new[] { "A", "B", "D" }, new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() });

            new LibData(new DatastoreSpec { Filename = file }).ReplaceShapesDescription(Path.Combine(ilStandardLIB.ExecutingAssemblyFolder, "data", "shapes.xlsx"));

            DataTable shapes = TestDb.Open(file).LoadData(Guid.Empty, null, new[] { DataItem.diShapes }, null, null).Tables[0];
            // Only A gets the sheet's description "Beam A"; B and D keep theirs because reading
            // stops at the first sheet row without an id.
            Assert.Equal(new[] { "Beam A", "shape B", "shape D" }, shapes.Select("", "ShpCode").Select(r => r["ShpDescr"].ToString()));
        }

        [Fact]
        public void ImportedShapesKeepNewIdsAndClashingOnesAreRekeyedWithTheirChildren()
        {
            // clash is a shape in both libraries and fresh only in a; present is an element in
            // both libraries and missing only in a.
            Guid clash = Guid.NewGuid(), fresh = Guid.NewGuid(), present = Guid.NewGuid(), missing = Guid.NewGuid();
            Services a = TestDb.Open(TestDb.NewFile());
            AddShapes(a, new[] { clash, fresh }, new[] { "ABCDEFGHIJKLMNOPQRST", "NEW" }, new[] { present, missing });
            string xml = TestDb.NewFile() + ".xml";
            // LoadShapes returns the shapes with their children; WriteSchema keeps the schema so
            // ImportShapes can read the same tables back.
            new LibData(a.ExnDataStores.Lib).LoadShapes(new List<Guid> { clash, fresh }).WriteXml(xml, XmlWriteMode.WriteSchema);
            Services b = TestDb.Open(TestDb.NewFile());
            AddShapes(b, new[] { clash }, new[] { "OLD" }, new[] { present });

            new LibData(b.ExnDataStores.Lib).ImportShapes(xml);

            DataSet ds = b.LoadData(Guid.Empty, null, ShapeItems, null, null);
            // The clashing shape is imported under a new id with its code marked: the 20-character
            // ABCDEFGHIJKLMNOPQRST keeps its first 19 characters and gains a trailing underscore,
            // giving ABCDEFGHIJKLMNOPQRS_.
            DataRow copy = ds.Tables[0].Select("ShpCode = 'ABCDEFGHIJKLMNOPQRS_'").Single();
            Guid copyId = (Guid)copy["ShpId"];
            Assert.Equal(new[] { "ABCDEFGHIJKLMNOPQRS_", "NEW", "OLD" }, ds.Tables[0].Select("", "ShpCode").Select(r => r["ShpCode"].ToString()));
            // fresh keeps its own id since b has no shape with it.
            Assert.Equal("NEW", ds.Tables[0].Select("ShpId = '" + fresh + "'").Single()["ShpCode"]);
            // Each of the three shapes has one parameter and one formula, and the copy's children
            // point at the copy's new id.
            foreach (string child in new[] { "SPShpId", "SFShpId" })
            {
                DataTable t = ds.Tables[child == "SPShpId" ? 1 : 2];
                Assert.Equal(3, t.Rows.Count);
                Assert.Single(t.Select(child + " = '" + copyId + "'"));
            }
            // Links are b's original one to present, the copy's to present and fresh's to missing.
            // The elements table gains missing and still holds present once.
            Assert.Equal(new[] { present, present, missing }.OrderBy(g => g), ds.Tables[3].Rows.Cast<DataRow>().Select(r => (Guid)r["SEId"]).OrderBy(g => g));
            Assert.Single(ds.Tables[3].Select("ShpId = '" + copyId + "' and SEId = '" + present + "'"));
            Assert.Equal(new[] { present, missing }.OrderBy(g => g), ds.Tables[4].Rows.Cast<DataRow>().Select(r => (Guid)r["SEId"]).OrderBy(g => g));
        }
    }
}
