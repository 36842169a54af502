/*
 * Merges library tables from an exported DataSet into the library for the given spec. Selected
 * tables are copied into m_dsLibData with only the rows to add marked as pending, and saved in one
 * SaveData call, after which a library Refresh notification is sent. Shapes are handled in a
 * second pass with their own save. Every selected table has to be present in ds, because each
 * lookup copies the result straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ILStandardLIB;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;

namespace HostServices
{
    public class LibDataImport
    {
        #region Fields

        /// <summary>
        /// Staging set for SaveData; it is cleared between the general pass and the shapes pass.
        /// </summary>
        DataSet m_dsLibData = new DataSet("LibData");

        #endregion

        #region Fields

        private LibData m_LibData;

        #endregion
        #region Public Methods

        public void Import(DatastoreSpec dsSpec, List<LibItem> items, DataSet ds)
        {
            if (items == null)
                return;

            m_LibData = new LibData(dsSpec);

            // Shapes are only noted during the loop and imported after the other tables are saved.
            bool bShapes = false;

            foreach (LibItem item in items)
            {
                if (!item.Selected)
                    continue;

                switch (item.Item)
                {
                    case DBTbl.alcLIBMeasurements: ImportCustomMeasurements(ds); break;
                    case DBTbl.alcLIBMeasurementsParams: ImportTable(ds, m_LibData.MeasurementsParams, item.Item.ToString(), "MPNo"); break;
                    case DBTbl.alcLIBRebarSizes: ImportTable(ds, m_LibData.RebarSizes, item.Item.ToString(), "RSCode"); break;
                    case DBTbl.alcLIBShapes: bShapes = true; break;
                    case DBTbl.alcLIBUnitAliases: ImportTable(ds, m_LibData.UnitAliases, item.Item.ToString(), "UnitType"); break;
                    case DBTbl.alcLIBDocSpecs: ImportTable(ds, m_LibData.DocSpecs, item.Item.ToString(), "DSId"); break;
                }
            }

            // Do this before importing the shapes, for the name rebarsizes
            m_LibData.SaveData(m_dsLibData);

            Notifications.NotificationsManager.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.Refresh, null));

            if (bShapes)
            {
                // Clearing stops the already-saved tables from being passed to SaveData a second
                // time.
                m_dsLibData.Tables.Clear();
                ImportShapes(ds);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Brings in every imported measurement row; a row whose MSRMNTGID already exists gets a
        /// new Guid, so both the existing and the imported record are kept.
        /// </summary>
        private void ImportCustomMeasurements(DataSet ds)
        {
            DataSet dsCurrentMeasurements = m_LibData.Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.diCustomMeasurements }, null, null);

            // No AcceptChanges here, so the row states come from ds, unlike the other tables.
            DataTable dtMes = ds.Tables[DBTbl.alcLIBMeasurements.ToString()].Copy();
            m_dsLibData.Tables.Add(dtMes);

            foreach (DataRow dr in dtMes.Rows)
            {
                DataRow[] rows = dsCurrentMeasurements.Tables[0].Select(string.Format("MSRMNTGID = '{0}'", dr["MSRMNTGID"].ToString()));
                if (rows.Length != 0) // record with same GUID
                    dr["MSRMNTGID"] = Guid.NewGuid();
            }
        }

        /// <summary>
        /// AcceptChanges marks every copied row Unchanged; only rows whose key is missing from
        /// libTable are then marked Added. Rows with existing keys carry no pending change, so they
        /// do not overwrite the library.
        /// </summary>
        private void ImportTable(DataSet ds, DataTable libTable, string tblName, string key)
        {
            DataTable dt = ds.Tables[tblName].Copy();
            dt.AcceptChanges();
            m_dsLibData.Tables.Add(dt);

            foreach (DataRow dr in dt.Rows)
            {
                // The key value is quoted as text in the Select filter, e.g. RSCode = '10'.
                DataRow[] rows = libTable.Select(string.Format("{0} = '{1}'", key, dr[key]));
                if (rows.Length == 0) // record doesn't exist so add it.
                    dr.SetAdded();
            }
        }

        /// <summary>
        /// Stages all five shape-related tables together, then passes each index of a shape row
        /// whose ShpId already exists in the library to m_LibData.SetNew before saving.
        /// </summary>
        private void ImportShapes(DataSet ds)
        {
            DataTable dtShp = ds.Tables[DBTbl.alcLIBShapes.ToString()].Copy();
            m_dsLibData.Tables.Add(dtShp);
            m_dsLibData.Tables.Add(ds.Tables[DBTbl.alcLIBShapeParams.ToString()].Copy());
            m_dsLibData.Tables.Add(ds.Tables[DBTbl.alcLIBShapeFormulae.ToString()].Copy());
            m_dsLibData.Tables.Add(ds.Tables[DBTbl.alcLIBShapesInStrctrlElmnts.ToString()].Copy());
            ImportStrctrlElmnts(ds);

            for (int i = 0; i < dtShp.Rows.Count; i++)
            {
                DataRow[] rows = m_LibData.Shapes.Select(string.Format("ShpId = '{0}'", dtShp.Rows[i]["ShpId"].ToString()));
                if (rows.Length != 0) // record with same GUID
                    m_LibData.SetNew(m_dsLibData, i);
            }

            m_LibData.SaveData(m_dsLibData);
        }

        private void ImportStrctrlElmnts(DataSet ds)
        {
            DataTable dt = ds.Tables[DBTbl.alcLIBStrctrlElmnts.ToString()].Copy();
            m_dsLibData.Tables.Add(dt);
            // The same add-only rule as ImportTable, keyed on SEId.
            dt.AcceptChanges();

            foreach (DataRow dr in dt.Rows)
            {
                DataRow[] rows = m_LibData.StrctrlElmnts.Select(string.Format("SEId = '{0}'", dr["SEId"]));
                if (rows.Length == 0) // record doesn't exist so add it.
                    dr.SetAdded();
            }
        }

        #endregion
    }
}
