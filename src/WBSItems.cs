/*
 * Holds a list of work item ids, created empty so callers can add to it directly.
 */
using System;
using System.Collections.Generic;

namespace HostServices
{
    public class WBSItems
    {
        public WBSItems()
        {
            WorkItems = new List<Guid>();
        }

        // list of work item ids
        public List<Guid> WorkItems { get; set; }
    }

}
