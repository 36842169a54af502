/*
 * Builds one populated project for the operation tests. It loads empty tables for twelve data
 * items, fills them with linked rows and writes them all in a single SaveData. The fields expose
 * the ids of every row so tests can find and edit them. The helpers Tree, Measurement and Load are
 * shared with the tests: Tree adds the common tree columns, Measurement builds on Tree, and Load
 * reads one data item back.
 */
using System;
using System.Data;
using System.Linq;
using HostServices;

namespace HostServices.Tests
{
    /// <summary>
    /// A project saved through Services as the program saves one: a folder with drawing D and its
    /// sheets S1 (2D) and S2 (rebars); work items W1, W2, W3; on S1 measurement M1 with child M1C,
    /// on S2 rebar measurement R1 with elements E1 (W1, 3 kg) and E2 (W3, 4 kg); M1 and M1C
    /// linked to W1 (5) and W2 (2), with instances, figure analysis, parameters and formulae; an
    /// IFC measurement on model version V1 of drawing D.
    /// </summary>
    class ProjectSample
    {
        /// <summary>
        /// Sv is the Services on the test file, and Ps is its project service.
        /// </summary>
        public Services Sv;
        public ProjectsService Ps;
        /// <summary>
        /// P is the selected project and Folder is its first folder. Both are set by the
        /// constructor.
        /// </summary>
        public Guid P, Folder;
        public readonly Guid D = Guid.NewGuid(), S1 = Guid.NewGuid(), S2 = Guid.NewGuid(), V1 = Guid.NewGuid(), W1 = Guid.NewGuid(), W2 = Guid.NewGuid(),
            W3 = Guid.NewGuid(), M1 = Guid.NewGuid(), M1C = Guid.NewGuid(), R1 = Guid.NewGuid(), E1 = Guid.NewGuid(), E2 = Guid.NewGuid(), Ifc = Guid.NewGuid();

        public ProjectSample()
        {
            // WithProject creates the database file and selects project P, so every later load and
            // save applies to P.
            Sv = TestDb.WithProject(out P);
            Ps = Sv.ProjectsHostServices;
            // The first folder must exist before drawing D, because D is stored under Folder.
            Ps.AddFirstFolder(null);
            Folder = (Guid)Ps.LoadFolders(Guid.Empty, null).Rows[0]["FldrId"];

            // The order of this array fixes the table indices used below, from 0 for WBS to 11 for
            // IFC measurement versions.
            var items = new[] { DataItem.diWBS, DataItem.diDrawings, DataItem.diMsrmnts2d, DataItem.diMeasurementWPs, DataItem.diMeasurementInstances,
                DataItem.diMeasurementInstancesWPs, DataItem.diMeasurementFigureAnalysis, DataItem.diMsrmntRebarElements, DataItem.diMsrmntParams,
                DataItem.diMsrmntFormulae, DataItem.diIfcMsrmnt, DataItem.diIfcMsrmntVersions };
            // Parameters match items by position, so only diIfcMsrmnt and diIfcMsrmntVersions get
            // parameter objects.
            DataSet ds = Sv.LoadData(Guid.Empty, null, items, null, new object[] { null, null, null, null, null, null, null, null, null, null,
                new MsrmntsLoadParams(), new IfcModelVersionsLoadParams() });
            DataTable wbs = ds.Tables[0], drawings = ds.Tables[1], ms = ds.Tables[2];

            int pos = 0;
            // pos is incremented before use, so the codes are "01", "02", "03" and the positions 1
            // to 3, all with P as parent.
            foreach (Guid w in new[] { W1, W2, W3 })
                TestDb.Row(wbs, "WPProjGID", P, "WPGID", w, "WPCode", "0" + ++pos, "WPDescr", "item " + pos, "ObjType", "0002", "ObjParentGID", P, "ObjPos", pos);

            // D sits under Folder. S1, S2 and V1 sit under D at positions 1 to 3, and only V1
            // carries a DRNGVersionId.
            Tree(drawings, D, "B002", Folder, 1, "DRNGProjGID", P, "DRNGGID", D, "DRNGDrawingGID", Guid.Empty, "DRNGTitle", "Plan", "DRNGType", 1, "DRNGOperationMode", 0);
            Tree(drawings, S1, "B021", D, 1, "DRNGProjGID", P, "DRNGGID", S1, "DRNGDrawingGID", D, "DRNGTitle", "Ground", "DRNGOperationMode", 1);
            Tree(drawings, S2, "B022", D, 2, "DRNGProjGID", P, "DRNGGID", S2, "DRNGDrawingGID", D, "DRNGTitle", "Roof", "DRNGOperationMode", 2);
            Tree(drawings, V1, "B005", D, 3, "DRNGProjGID", P, "DRNGGID", V1, "DRNGDrawingGID", D, "DRNGTitle", "Model", "DRNGOperationMode", 3, "DRNGVersionId", 1);

            // M1 hangs from sheet S1. M1C lies on the same sheet but has M1 as parent, which makes
            // it M1's child.
            Measurement(ms, M1, S1, S1, (int)MSRMNT.rt2DPolygon, "Slab");
            Measurement(ms, M1C, S1, M1, (int)MSRMNT.rt2DLine, "Slab edge");
            Measurement(ms, R1, S2, S2, (int)MSRMNT.rtRebars, "Rebars");

            TestDb.Row(ds.Tables[3], "ProjGID", P, "MSRMNTGID", M1, "WPGID", W1, "Value", 5.0);
            TestDb.Row(ds.Tables[3], "ProjGID", P, "MSRMNTGID", M1C, "WPGID", W2, "Value", 2.0);
            // This adds three instances: M1/1, M1/2 and M1C/1.
            foreach (var mi in new[] { Tuple.Create(M1, 1), Tuple.Create(M1, 2), Tuple.Create(M1C, 1) })
                TestDb.Row(ds.Tables[4], "MIProjGID", P, "MIMeasurementGID", mi.Item1, "MIId", mi.Item2, "MIDescr", "instance " + mi.Item2);
            TestDb.Row(ds.Tables[5], "ProjGID", P, "MSRMNTGID", M1, "InstanceId", 1, "WPGID", W1);
            TestDb.Row(ds.Tables[6], "MFAProjGID", P, "MFAMeasurementGID", M1, "MFADrawingHandle", "A1", "MFAFigureId", 1);
            TestDb.Row(ds.Tables[6], "MFAProjGID", P, "MFAMeasurementGID", M1C, "MFADrawingHandle", "B2", "MFAFigureId", 1);
            // The rebar elements are tree rows under R1, each linked to a work item with a weight.
            Tree(ds.Tables[7], E1, "B041", R1, 1, "MREProjId", P, "MREMsrmntId", R1, "MREId", E1, "MREWBSId", W1, "MREWeight", 3.0);
            Tree(ds.Tables[7], E2, "B041", R1, 2, "MREProjId", P, "MREMsrmntId", R1, "MREId", E2, "MREWBSId", W3, "MREWeight", 4.0);
            foreach (Guid m in new[] { M1, M1C })
            {
                TestDb.Row(ds.Tables[8], "MPProjGID", P, "MPMsrmntGID", m, "MPId", 1, "MPCode", m == M1 ? "W" : "H");
                TestDb.Row(ds.Tables[9], "MFProjGID", P, "MFMsrmntGID", m, "MFId", 1, "MFCode", m == M1 ? "F" : "G");
            }
            TestDb.Row(ds.Tables[10], "IfcMsrmntProjId", P, "IfcMsrmntId", Ifc, "IfcMsrmntDocId", V1, "IfcMsrmntOwnerId", Guid.Empty, "IfcMsrmntWBSId", W1, "IfcMsrmntDescr", "Walls");
            TestDb.Row(ds.Tables[11], "IMVProjId", P, "IMVMsrmntId", Ifc, "IMVModelId", V1, "IMVFlag", 1, "IMVValue", 12.5);
            // One SaveData writes all twelve tables together.
            Sv.SaveData(Guid.Empty, ds);
        }

        /// <summary>Adds a row with its tree columns and the given column name/value pairs.</summary>
        public DataRow Tree(DataTable t, Guid id, string type, Guid parent, int pos, params object[] nameValues)
        {
            // The tree columns come first and the caller's pairs follow. Every row is rooted at P
            // with a modification counter of 1.
            return TestDb.Row(t, new object[] { "ObjTreeRootGID", P, "ObjGID", id, "ObjType", type, "ObjParentGID", parent, "ObjPos", pos, "ObjTreeModificationCntr", 1 }
                .Concat(nameValues).ToArray());
        }

        public DataRow Measurement(DataTable ms, Guid id, Guid sheet, Guid parent, int type, string descr)
        {
            // Every measurement is created at position 1 and has no owner (Guid.Empty).
            return Tree(ms, id, "B003", parent, 1, "MSRMNTProjGID", P, "MSRMNTGID", id, "MSRMNTDRNGGID", sheet, "MSRMNTOwnerGID", Guid.Empty, "MSRMNTType", type, "MSRMNTDescr", descr);
        }

        public DataTable Load(DataItem item, object prms = null)
        {
            // The single parameter object is wrapped in an array to line up with the single item,
            // and the first table of the result is returned.
            return Sv.LoadData(Guid.Empty, null, new[] { item }, null, new[] { prms }).Tables[0];
        }
    }
}
