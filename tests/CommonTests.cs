/*
 * Tests the static helpers of HostServices. They cover the operations registry, the instance-type
 * table keyed by measurement and instance number, drawing tree node codes, and the services holder
 * in CommonInfo. They also cover how measurement analysis rows drop their sign, GUID quoting, and
 * how DatastoreSpec copies, compares specs and moves its file. The CommonInfo test clears static
 * services and puts them back in finally, so the tests around it still find them.
 */
using System;
using System.IO;
using System.Linq;
using HostServices;
using Xunit;

namespace HostServices.Tests
{
    public class OperationsTests
    {
        [Fact]
        public void OperationsAreAddedOnceFoundRemovedAndListedAsASnapshot()
        {
            // The second spec reuses op's id, so it is expected to be ignored rather than replace
            // op; the empty-id spec and null are expected to be skipped.
            var op = new OperationSpec(Guid.NewGuid(), "first", 1);
            Operations.AddOperation(op);
            Operations.AddOperation(new OperationSpec(op.Id, "second", 2));
            Operations.AddOperation(new OperationSpec(Guid.Empty, "empty", 3));
            Operations.AddOperation(null);

            Assert.Same(op, Operations.GetOperationData(op.Id));
            // OperationsData hands out a copy: after RemoveOperation the registry no longer finds
            // op, yet the list taken earlier still holds it.
            var snapshot = Operations.OperationsData;
            Assert.Single(snapshot, o => o.Id == op.Id);
            Assert.DoesNotContain(snapshot, o => o.Id == Guid.Empty);

            Operations.RemoveOperation(op.Id);
            Assert.Null(Operations.GetOperationData(op.Id));
            Assert.Contains(op, snapshot);
        }
    }

    public class InstancesTypesTests
    {
        /// <summary>
        /// Joins all fields into one comma list, with booleans as 1 or 0 and flag fields as their
        /// text, so one string compares the whole set and a failure shows every field. The
        /// positions in the expected strings below follow this order.
        /// </summary>
        static string Flags(InstanceTypeParams p)
        {
            return string.Join(",", p.Code, p.InImageDrawing ? 1 : 0, p.HasMarkingFigure ? 1 : 0, p.PrimaryMeasuredUnit, p.Is3d ? 1 : 0,
                p.HasExtraLength ? 1 : 0, p.HasInputSegmentLength ? 1 : 0, p.SlopeFlag, p.CommonHeightFlag, p.CommonAreaFlag,
                p.InputHeightPerNode ? 1 : 0, p.InputAreaPerSelection ? 1 : 0, p.CommonVolumeFlag, p.WidthFlag, p.InputVolumePerSelection ? 1 : 0);
        }

        [Fact]
        public void InstanceTypesCarryTheFlagsOfTheirMeasurementAndInstanceType()
        {
            // Reading one string, GetInstanceType(3, 4) gives code 3_4, 0 and 0 for image drawing
            // and marking figure, L as primary unit and 1 for Is3d. Then come 0, 0, N for extra
            // length, segment length and slope, O for common height and N for common area. Then 1
            // for InputHeightPerNode, 0 for area per selection, N for common volume, ? for width
            // and 0 for volume per selection.
            Assert.Equal("1_4,1,1,I,0,0,0,N,N,N,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(1, 4)));
            Assert.Equal("2_4,1,0,L,0,1,0,N,N,N,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(2, 4)));
            Assert.Equal("2_6,0,0,L,0,0,1,N,N,N,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(2, 6)));
            Assert.Equal("3_1,1,0,A,1,0,0,O,N,N,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(3, 1)));
            Assert.Equal("3_4,0,0,L,1,0,0,N,O,N,1,0,N,?,0", Flags(InstancesTypes.GetInstanceType(3, 4)));
            Assert.Equal("3_5,1,1,I,0,0,0,N,N,O,0,1,N,?,0", Flags(InstancesTypes.GetInstanceType(3, 5)));
            Assert.Equal("3_10,1,1,I,0,0,0,N,N,Y,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(3, 10)));
            Assert.Equal("4_2,0,0,A,1,0,0,N,Y,N,0,0,N,?,0", Flags(InstancesTypes.GetInstanceType(4, 2)));
            Assert.Equal("4_3,1,0,L,1,0,0,N,O,N,1,0,N,Y,0", Flags(InstancesTypes.GetInstanceType(4, 3)));
            Assert.Equal("4_6,0,1,I,0,0,0,N,N,N,0,0,O,?,1", Flags(InstancesTypes.GetInstanceType(4, 6)));
            Assert.Equal("4_7,0,1,I,0,0,0,N,N,N,0,0,Y,?,0", Flags(InstancesTypes.GetInstanceType(4, 7)));
        }

        [Fact]
        public void UnknownMeasurementAndInstancePairThrows()
        {
            // Both a measurement with an unlisted instance number (1, 5) and an unlisted
            // measurement (5, 1) are expected to throw.
            Assert.ThrowsAny<Exception>(() => InstancesTypes.GetInstanceType(1, 5));
            Assert.ThrowsAny<Exception>(() => InstancesTypes.GetInstanceType(5, 1));
        }
    }

    public class CommonInfoTests
    {
        [Fact]
        public void DrawingTreeNodeTypesHaveTheirStoredCodes()
        {
            // Folder nodes map to CommonInfo.TreeFldrType, other node types to fixed codes, and
            // dtntNone to the empty string.
            Assert.Equal(CommonInfo.TreeFldrType, CommonInfo.GetDrawingTreeNodeTypeStr(DrawingTreeNodeType.dtntFolder));
            Assert.Equal("B022", CommonInfo.GetDrawingTreeNodeTypeStr(DrawingTreeNodeType.dtntRebarsSheet));
            Assert.Equal("B042", CommonInfo.GetDrawingTreeNodeTypeStr(DrawingTreeNodeType.dtntSubStrctrlElmnt));
            Assert.Equal("", CommonInfo.GetDrawingTreeNodeTypeStr(DrawingTreeNodeType.dtntNone));
        }

        [Fact]
        public void ReadingUnsetServicesThrows()
        {
            // Reading exnServices while it is unset throws, so the current value is read only when
            // the initialized flag is true. Assigning null must make that flag false.
            var saved = CommonInfo.exnServicesInitialized ? CommonInfo.exnServices : null;
            CommonInfo.exnServices = null;
            try
            {
                Assert.False(CommonInfo.exnServicesInitialized);
                Assert.ThrowsAny<Exception>(() => CommonInfo.exnServices);
            }
            finally
            {
                CommonInfo.exnServices = saved;
            }
        }

        [Fact]
        public void ExpressionNoSignDropsTheMinusAndItsBracketsOnlyForNegativeRows()
        {
            // Only when InstanceSign is -1 is a leading minus removed, together with the brackets
            // it opens; with sign 1 the text is kept as is, and a null Expression gives "".
            Assert.Equal("2*3", new MeasurementsAnalysisRow { Expression = "-(2*3)", InstanceSign = -1 }.ExpressionNoSign);
            Assert.Equal("2*3", new MeasurementsAnalysisRow { Expression = "-2*3", InstanceSign = -1 }.ExpressionNoSign);
            Assert.Equal("-(2*3)", new MeasurementsAnalysisRow { Expression = "-(2*3)", InstanceSign = 1 }.ExpressionNoSign);
            Assert.Equal("", new MeasurementsAnalysisRow { InstanceSign = -1 }.ExpressionNoSign);
        }

        [Fact]
        public void GuidToStrQuotesGuidsAndRefusesOtherText()
        {
            var id = Guid.NewGuid();
            var service = new Service();
            // Valid GUID text comes back in single quotes, ready for SQL; any other text gives the
            // empty string.
            Assert.Equal("'" + id + "'", service.GuidToStr(id.ToString()));
            Assert.Equal("", service.GuidToStr("not a guid"));
        }
    }

    public class DatastoreSpecTests
    {
        [Fact]
        public void DuplicateCopiesEveryFieldAndSameStoreIsFoundByMode()
        {
            // Every field gets a distinct value so the copy check can tell a wrong field apart.
            var spec = new DatastoreSpec { AppMode = ApplicationMode.exnSQLServer, ServerName = "srv", DBName = "db", Port = 5, ServerUserId = "u",
                ServerPassword = "p", ProjectsDBPassword = "pp", Filename = "f", ServiceSpecificFlags = "x" };
            var copy = (DatastoreSpec)spec.Duplicate();

            Assert.Equal(new object[] { ApplicationMode.exnSQLServer, "srv", "db", 5, "u", "p", "pp", "f", "x" },
                new object[] { copy.AppMode, copy.ServerName, copy.DBName, copy.Port, copy.ServerUserId, copy.ServerPassword, copy.ProjectsDBPassword, copy.Filename, copy.ServiceSpecificFlags });
            // Changing DBName makes IsSame false. An exnSQLServerCompact spec matches a spec with
            // only Filename set, while two cxnSQLServer specs with nothing else set do not match.
            Assert.True(spec.IsSame(copy));
            copy.DBName = "other";
            Assert.False(spec.IsSame(copy));
            Assert.True(new DatastoreSpec { AppMode = ApplicationMode.exnSQLServerCompact }.IsSame(new DatastoreSpec { Filename = "any" }));
            Assert.False(new DatastoreSpec { AppMode = ApplicationMode.cxnSQLServer }.IsSame(new DatastoreSpec { AppMode = ApplicationMode.cxnSQLServer }));
            // exnMdb counts as single-user, exnSQLServer does not.
            Assert.True(new DatastoreSpec { AppMode = ApplicationMode.exnMdb }.IsSingleUser);
            Assert.False(spec.IsSingleUser);
        }

        [Fact]
        public void MoveDBMovesTheFileToTheTempFolderAndBackOnlyInFileMode()
        {
            // The unique folder keeps runs apart, but the name proj.db is fixed because the file
            // is expected directly under the temp folder after the move.
            string file = Path.Combine(Path.GetTempPath(), "move" + Guid.NewGuid().ToString("N"), "proj.db");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "data");
            var spec = new DatastoreSpec { Filename = file };

            // With a server AppMode MoveDB returns false. For a spec with only Filename set, true
            // moves the file into the temp folder and false moves it back with its content.
            Assert.False(new DatastoreSpec { AppMode = ApplicationMode.exnSQLServer, Filename = file }.MoveDB(true));
            Assert.True(spec.MoveDB(true));
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "proj.db")));
            Assert.True(spec.MoveDB(false));
            Assert.Equal("data", File.ReadAllText(file));
        }
    }
}
