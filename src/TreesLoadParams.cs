using System;

namespace HostServices
{
    /// <summary>
    /// Parameters for loading a tree node together with its children.
    /// </summary>
    public class TreesLoadParams
    {
        // load node, and all its children, from this parent
        public Guid ParentId { get; set; }

        public TreesLoadParams()
        {
        }
    }

}
