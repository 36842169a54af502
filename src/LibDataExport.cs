/*
 * Copies the selected library tables, read through LibData for the given spec, into one DataSet
 * named LibData; shapes are loaded only for the given ids. A table name already in the set is not
 * added again, and the method returns null when nothing was added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ILStandardLIB;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;

namespace HostServices
{
    public class LibDataExport
    {
        #region Fields

        /// <summary>
        /// Created once per instance, so a second Export on the same object keeps the tables from
        /// the first and skips names already present.
        /// </summary>
        DataSet m_dsLibData = new DataSet("LibData");

        #endregion

        #region Fields

        private LibData m_LibData;

        #endregion
        #region Public Methods

        public DataSet Export(DatastoreSpec dsSpec, List<LibItem> items, List<Guid> shapeIds)
        {
            if (items == null)
                return null;

            m_LibData = new LibData(dsSpec);
          
            foreach (LibItem item in items)
            {
                if (!item.Selected)
                    continue;

                switch (item.Item)
                {
                    case DBTbl.alcLIBMeasurements: AddTable(m_LibData.Measurements); break;
                    case DBTbl.alcLIBMeasurementsParams: AddTable(m_LibData.MeasurementsParams); break;
                    case DBTbl.alcLIBRebarSizes: AddTable(m_LibData.RebarSizes); break;
                    case DBTbl.alcLIBShapes: ExportShapes(shapeIds); break;
                    case DBTbl.alcLIBUnitAliases: AddTable(m_LibData.UnitAliases); break;
                    case DBTbl.alcLIBDocSpecs: AddTable(m_LibData.DocSpecs); break;
                }
            }

            return m_dsLibData.Tables.Count == 0 ? null : m_dsLibData;
        }

        #endregion
        #region Private Methods

        private void AddTable(DataTable dt)
        {
            // Copies, rather than adding, the source table, since a DataTable can belong to only
            // one DataSet; a table with a name already present is skipped.
            if (m_dsLibData.Tables[dt.TableName] == null)
                m_dsLibData.Tables.Add(dt.Copy());
        }

        private void ExportShapes(List<Guid> shapeIds)
        {
            // Each shape table is copied here and copied again in AddTable, so m_dsLibData never
            // holds the tables owned by dsShapes.
            DataSet dsShapes = m_LibData.LoadShapes(shapeIds);

            foreach (DataTable dt in dsShapes.Tables)
                AddTable(dt.Copy());
        }

        #endregion
    }
}
