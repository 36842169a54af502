using HostServices;
using ILVSLib.Datastores;
using static exnHost.exnSchema;

namespace exnHost
{
    /// <summary>
    /// The library of the file mode; a new library is filled with the default data that ships
    /// beside the program.
    /// </summary>
    public class exnLibHostServices : LibraryService
    {
        public exnLibHostServices(DatastoreSpec dsSpec) : base(dsSpec)
        {
        }

        public override Datastore Datastore
        {
            get { return m_Datastore ?? (m_Datastore = Open(dsSpec)); }
        }

        /// <summary>
        /// Creates the tables of a new library as they stand before update 1, then loads the
        /// default data into them.
        /// </summary>
        protected override void CheckDB()
        {
            if (Datastore.TableExists(DBTbl.alcLIBShapes.ToString()))
                return;
            Create(Datastore, DBTbl.alcLIBDocSpecs.ToString(), "DSId", Gid("DSId"), Str("DSCode", 50), Str("DSDescription", 100));
            Create(Datastore, DBTbl.alcLIBMeasurements.ToString(), "MSRMNTGID", Gid("MSRMNTGID"), Str("MSRMNTDescr", 100), Memo("MSRMNTParams"), Memo("MSRMNTFuncs"), Byte("MSRMNTIsVisible"));
            Create(Datastore, DBTbl.alcLIBMeasurementsParams.ToString(), "MPNo", Int("MPNo"), Str("MPDescr", 100));
            Create(Datastore, DBTbl.alcLIBRebarSizes.ToString(), "RSCode", Str("RSCode", 20));
            Create(Datastore, DBTbl.alcLIBRebarTypes.ToString(), "RTId", Gid("RTId"));
            Create(Datastore, DBTbl.alcLIBShapes.ToString(), "ShpId", Gid("ShpId"), Str("ShpCode", 20), Str("ShpDescr", 100));
            Create(Datastore, DBTbl.alcLIBShapeParams.ToString(), "SPId", Gid("SPId"), Gid("SPShpId"));
            Create(Datastore, DBTbl.alcLIBShapeFormulae.ToString(), "SFId", Gid("SFId"), Gid("SFShpId"));
            Create(Datastore, DBTbl.alcLIBStrctrlElmnts.ToString(), "SEId", Gid("SEId"));
            Create(Datastore, DBTbl.alcLIBShapesInStrctrlElmnts.ToString(), "SEId,ShpId", Gid("SEId"), Gid("ShpId"));
            Create(Datastore, DBTbl.alcLIBUnitAliases.ToString(), "UnitType", Int("UnitType"), Str("Unit", 20), Str("UnitAlias", 20));
            LoadDefaultData(null);
        }
    }
}
