using System;

namespace HostServices
{
    /// <summary>
    /// Parameters for loading work breakdown items.
    /// </summary>
    public class WBSLoadParams
    {
        // load these work items
        public Guid WPId { get; set; }

        public WBSLoadParams()
        {
        }
    }

}
