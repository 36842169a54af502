/*
 * Tests object locking, the global lock and start-up settings against one sample project shared
 * within each test. The current user is static: As writes ilLIB.AppFlags.UserGID and hands back
 * the same Services, so the single object acts for Anna or Ben in turn. The constructor adds both
 * users to alcAMUsers so that a lock holder can be reported by name.
 */
using System;
using System.Data;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using Xunit;

namespace HostServices.Tests
{
    public class ApplicationManagementTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own
        /// ProjectSample and its own inserted users.
        /// </summary>
        readonly ProjectSample s = new ProjectSample();
        readonly Guid anna = Guid.NewGuid(), ben = Guid.NewGuid();
        /// <summary>
        /// Read when the instance is built, before any As call, so Dispose can restore the user
        /// that was current before the test.
        /// </summary>
        readonly string savedUser = ilLIB.AppFlags.UserGID;

        public ApplicationManagementTests()
        {
            // UserId and Name both take the @p1 value, so the holder name another user sees is the
            // plain name, "Anna" in the locking test.
            foreach (var user in new[] { Tuple.Create(anna, "Anna"), Tuple.Create(ben, "Ben") })
                s.Sv.AppMngmntHostServices.Datastore.ExecScript("Insert Into alcAMUsers (UserGID,UserId,Name) Values (@p0,@p1,@p1)", null, user.Item1, user.Item2);
        }

        public void Dispose()
        {
            // UserGID and Services.NoLocks are static; leaving either set would change the user or
            // the locking seen by later tests.
            ilLIB.AppFlags.UserGID = savedUser;
            Services.NoLocks = false;
        }

        /// <summary>
        /// The switch lasts until the next As call, so every call chained after As(x), and any
        /// later call through s.Sv, runs as x.
        /// </summary>
        Services As(Guid user)
        {
            ilLIB.AppFlags.UserGID = user.ToString();
            return s.Sv;
        }

        [Fact]
        public void ADrawingLockedByOneUserIsOnlyLoadedForAnotherUntilItIsReleased()
        {
            // drawing is the code of the whole drawing (empty sheet id) and sheet is the code of
            // sheet S1, so locks can be checked at both levels.
            string drawing = s.Sv.DocCode(s.P, s.D, Guid.Empty), sheet = s.Sv.DocCode(s.P, s.D, s.S1);
            As(anna).LoadData(Guid.Empty, null, new[] { DataItem.diDrawings }, new[] { drawing }, new object[] { new DrawingsLoadParams { DrngId = s.D } }, ObjectUseMode.Locked);
            Assert.Equal(ObjectUseMode.Locked, s.Sv.GetObjectMode(DataItem.diDrawings, drawing));

            string editing = null;
            // Ben is refused Anna's lock, editing receives the holder's name, and Ben's own mode
            // for the drawing stays None.
            Assert.False(As(ben).CanLockData(DataItem.diDrawings, drawing, ref editing));
            Assert.Equal("Anna", editing);
            Assert.Equal(ObjectUseMode.None, s.Sv.GetObjectMode(DataItem.diDrawings, drawing));
            // While Anna holds the drawing, Ben's project-wide call fails with the flag true and
            // succeeds with false, and LockDrawing with both flags false fails.
            Assert.False(s.Sv.LockDrawings(s.P, true));
            Assert.True(s.Sv.LockDrawings(s.P, false));
            Assert.False(s.Sv.LockDrawing(s.P, s.D, false, false));
            // Ben can still open sheet S1, but only in Loaded mode; the usage tables of the
            // drawing and the sheet list two rows between them.
            s.Sv.LockSheet(s.P, s.D, s.S1, false);
            Assert.Equal(ObjectUseMode.Loaded, s.Sv.GetObjectMode(DataItem.diDrawings, sheet));
            Assert.Equal(2, s.Sv.GetObjectUsage(DataItem.diDrawings, drawing).Rows.Count + s.Sv.GetObjectUsage(DataItem.diDrawings, sheet).Rows.Count);

            // Once Anna's in-use records for the project are cleared, Ben can lock the drawing.
            // Anna's next LockDrawing with the first flag true returns false and leaves her in
            // Loaded mode.
            As(anna).AppMngmntHostServices.ClearProjectObjectsInUse(s.P);
            Assert.Equal(ObjectUseMode.None, s.Sv.GetObjectMode(DataItem.diDrawings, drawing));
            Assert.True(As(ben).LockDrawing(s.P, s.D, false, true));
            Assert.Equal(ObjectUseMode.Locked, s.Sv.GetObjectMode(DataItem.diDrawings, drawing));
            Assert.False(As(anna).LockDrawing(s.P, s.D, true, false));
            Assert.Equal(ObjectUseMode.Loaded, s.Sv.GetObjectMode(DataItem.diDrawings, drawing));

            // Unlocking the sheet drops it to None; clearing the drawing entry then frees the
            // drawing for Anna.
            As(ben).UnLockSheet(s.P, s.D, s.S1);
            Assert.Equal(ObjectUseMode.None, s.Sv.GetObjectMode(DataItem.diDrawings, sheet));
            s.Sv.AppMngmntHostServices.ClearObjectsInUse(new[] { DataItem.diDrawings }, new[] { drawing });
            Assert.True(As(anna).LockDrawing(s.P, s.D, false, false));
        }

        [Fact]
        public void NoLocksAllowsEverythingAndNoneIsNotAMode()
        {
            Services sv = As(ben);
            // SetObjectsMode is expected to throw when asked to set the mode None.
            Assert.ThrowsAny<Exception>(() => sv.AppMngmntHostServices.SetObjectsMode("diDrawings__x", ObjectUseMode.None, null));
            sv.LoadData(Guid.Empty, null, new[] { DataItem.diWBS }, new[] { "wbs" }, null, ObjectUseMode.Locked);
            // With NoLocks on, Anna may lock what Ben holds, any code reports Locked and usage
            // lists no rows.
            Services.NoLocks = true;
            string editing = "";
            Assert.True(As(anna).CanLockData(DataItem.diWBS, "wbs", ref editing));
            Assert.Equal(ObjectUseMode.Locked, sv.GetObjectMode(DataItem.diWBS, "other"));
            Assert.Empty(sv.GetObjectUsage(DataItem.diWBS, "wbs").Rows);
            Services.NoLocks = false;
            // sv is the same Services and the last As call made Anna current, so this check runs
            // as Anna against Ben's lock once NoLocks is off.
            Assert.False(sv.CanLockData(DataItem.diWBS, "wbs", ref editing));
        }

        [Fact]
        public void GlobalLockIsTakenOnceUntilRemovedAndObjectStatusIsCleared()
        {
            ApplicationManagementService am = As(anna).AppMngmntHostServices;
            // The global lock goes to one user at a time: Anna gets it, Ben is refused, and after
            // removal it can be taken again.
            Assert.True(am.SetGlobalLock(null));
            Assert.False(As(ben).AppMngmntHostServices.SetGlobalLock(null));
            am.Datastore.ExecScript("Insert Into alcObjectsStatus (ObjId,Version) Values ('A123-1','v')");
            am.ClearObjectStatus("A123-%");
            Assert.Single(am.Datastore.CreateAndLoadDatatable("s", "Select * From alcObjectsStatus").Rows);
            am.RemoveGlobalLock(null);
            Assert.True(am.SetGlobalLock(null));
        }

        [Fact]
        public void InitializeSetsTheProductFlagsAndKeepsTheUserSettings()
        {
            // ApplicationName and AppFlags are static, so finally restores them even when an
            // assertion fails.
            string savedName = ilStandardLIB.ApplicationName;
            try
            {
                ApplicationManagementService am = As(ben).AppMngmntHostServices;
                ilLIB.AppFlags.Development = true;
                ilLIB.AppFlags.DBNames = "db1";
                // Each product is paired with the ShowWPId that Initialize should leave. ShowWPId
                // is set true before each call; it stays true for Constraxion and is cleared for
                // QTOBooster. ShowWPCode and ShowWPCodeOnMainForm become true, Development stays
                // true and CommonDB is false.
                foreach (var product in new[] { Tuple.Create("Constraxion", true), Tuple.Create("QTOBooster", false) })
                {
                    ilStandardLIB.ApplicationName = product.Item1;
                    ilLIB.AppFlags.ShowWPId = true;
                    am.Initialize();
                    Assert.Equal(new[] { true, true, product.Item2, true, false }, new[] { ilLIB.AppFlags.ShowWPCode, ilLIB.AppFlags.ShowWPCodeOnMainForm,
                        ilLIB.AppFlags.ShowWPId, ilLIB.AppFlags.Development, ilLIB.AppFlags.CommonDB });
                    // UserGID and DBNames must survive Initialize; joining them checks both in one
                    // assertion.
                    Assert.Equal(ben.ToString() + "db1", ilLIB.AppFlags.UserGID + ilLIB.AppFlags.DBNames);
                }
                // For any other product name, ShowWPCode ends up false.
                ilStandardLIB.ApplicationName = "Other";
                am.Initialize();
                Assert.False(ilLIB.AppFlags.ShowWPCode);

                // LoadUsers runs the given query; UserGID must come back as a Guid for the
                // comparison with anna to hold.
                DataTable users = am.LoadUsers("User", "Select * From alcAMUsers Where Name = 'Anna'");
                Assert.Equal(anna, users.Rows[0]["UserGID"]);
            }
            finally
            {
                ilStandardLIB.ApplicationName = savedName;
                ilLIB.AppFlags.SetDefaults();
            }
        }
    }
}
