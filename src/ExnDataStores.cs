/*
 * Holds three DatastoreSpec slots, Proj, Lib and AppMngmnt, all null until a caller sets them.
 */
using ILStandardLIB;
using HostServices;
using ILVSLib.Datastores;
using ILVSLib;

namespace HostServices
{
    public class ExnDataStores
    {
        #region Fields

        #endregion

        #region Properties

        public DatastoreSpec Proj { get; set; }
        public DatastoreSpec Lib { get; set; }
        public DatastoreSpec AppMngmnt { get; set; }

        #endregion

        #region Instantiation

        public ExnDataStores()
        {
            Proj = null;
            Lib = null;
            AppMngmnt = null;
        }

        #endregion
    }
}
