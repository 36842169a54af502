/*
 * Builds the list of library tables offered for selection, one LibItem per main library table.
 * Each item has a resource-based description and a running Id, and is included when no DataSet is
 * given or when the DataSet has a table of that name.
 */
using System.ComponentModel;
using System.Data;
using ILStandardLIB;
using HostServices;
using ILVSLib;

namespace HostServices
{
    public class LibItem
    {
        /// <summary>
        /// Counts from 1 across the items actually added, so skipped tables leave no gaps.
        /// </summary>
        public int Id { get; set; }
        public DBTbl Item { get; set; }
        public string Description { get; set; }
        public bool Selected { get; set; }
    }

    public class LibItems
    {
        #region Properties

        public BindingList<LibItem> Items { get; set; }
        #endregion
        #region Instantiation

        public LibItems(DataSet items, bool isSelected)
        {
            Fill(items, isSelected);
        }

        #endregion
        #region Private Methods

        private void Fill(DataSet items, bool isSelected)
        {
            Items = new BindingList<LibItem>();

            int idx = 6; // length of the "alcLIB" prefix
            int ind = 0;

            foreach (DBTbl tbl in DBTablesSet.MainLibTables)
            {
                // Strips the prefix from the enum name, e.g. alcLIBRebarSizes becomes RebarSizes,
                // which is then used as the resource key.
                string sId = tbl.ToString().Substring(idx, tbl.ToString().Length - idx);
                string desc = ilStandardLIB.RsrcMngr.rsrcGet(null, sId);
                // When no resource text is found, the stripped name is used as the description.
                if (string.IsNullOrEmpty(desc))
                    desc = sId;

                if (items == null || items.Tables[tbl.ToString()] != null)
                    Items.Add(new LibItem() { Id = ++ind, Item = tbl, Description = desc, Selected = isSelected });
            }
        }

        #endregion
    }
}
