using System;

namespace HostServices
{
    /// <summary>
    /// Holds basic information required to focus on a node
    /// </summary>
    public class pncFocusNodeInfo
    {
        /// <summary>
        /// Gets Sets the id of the measurement
        /// </summary>
        public Guid FocusToNodeId { get; set; }
        /// <summary>
        /// Gets/ Sets the id of the work package
        /// </summary>
        public Guid WPId { get; set; }
        /// <summary>
        /// Gets / Sets undo information
        /// </summary>
        public object UndoInfo { get; set; }
    }
}
