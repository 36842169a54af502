using System;
using System.Data;

namespace HostServices
{
    /// <summary>
    /// Pairs an item's original id and value with its current ones.
    /// </summary>
    public class MsrmntWBSItem
    {
        public Guid OriginalId { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// For manually edited items stores the current state of the item: added, deleted or edited
        /// </summary>
        public DataRowState State { get; set; }
        public double OriginalValue { get; set; }
        public double Value { get; set; }
    }
}
