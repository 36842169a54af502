/*
 * Empties the selected library tables in the given datastore with unconditional DELETE statements.
 * Shapes take their four related tables with them, in a set order, and items of any other table
 * type are ignored.
 */
using System.Collections.Generic;
using ILStandardLIB;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;

namespace HostServices
{
    public class LibDataClear
    {
        #region Private Fields

        /// <summary>
        /// Set by Clear before ClearTable needs it; a call with null items leaves it unset.
        /// </summary>
        private Datastore m_Datastore;

        #endregion

        #region Public Methods

        public void Clear(Datastore datastore, List<LibItem> items)
        {
            if (items == null)
                return;

            m_Datastore = datastore;

            foreach (LibItem item in items)
            {
                if (!item.Selected)
                    continue;

                switch (item.Item)
                {
                    case DBTbl.alcLIBDocSpecs:
                    case DBTbl.alcLIBMeasurements:
                    case DBTbl.alcLIBMeasurementsParams:
                    case DBTbl.alcLIBRebarSizes:
                    case DBTbl.alcLIBUnitAliases:

                        ClearTable(item.Item);
                        break;

                    case DBTbl.alcLIBShapes:

                        // alcLIBShapes is cleared last, after its four related tables.
                        ClearTable(DBTbl.alcLIBShapesInStrctrlElmnts);
                        ClearTable(DBTbl.alcLIBStrctrlElmnts);
                        ClearTable(DBTbl.alcLIBShapeParams);
                        ClearTable(DBTbl.alcLIBShapeFormulae);
                        ClearTable(DBTbl.alcLIBShapes);
                        break;
                }
            }
        }

        #endregion
        #region Private Methods

        private void ClearTable(DBTbl tbl)
        {
            // Deletes every row with no WHERE clause and uses no explicit transaction.
            string sql = string.Format("Delete From {0}", tbl.ToString());
            m_Datastore.ExecScript(sql, (object)null);
        }

        #endregion
    }
}
