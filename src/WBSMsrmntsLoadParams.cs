using System;

namespace HostServices
{
    /// <summary>
    /// Parameters for loading measurements linked to work items; string filters may be left null.
    /// </summary>
    public class WBSMsrmntsLoadParams
    {
        // if needed, use this measurement id
        public Guid MsrmntId { get; set; }
        // if needed, load these field names
        public string MsrmntFields { get; set; }
        // if needed, load only measurements from these categories
        public string MsrmntTypes { get; set; }
        // optionally, load empty dataset including constraints only
        public bool LoadEmpty { get; set; }

        public WBSMsrmntsLoadParams()
        {
        }
    }

}
