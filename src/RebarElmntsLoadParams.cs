using System;

namespace HostServices
{
    /// <summary>
    /// Parameters for loading rebar elements; which of the ids is used is decided by the loading
    /// method.
    /// </summary>
    public class RebarElmntsLoadParams
    {
        // load rebar elements from this root statemet id
        public Guid RootMsrmntId { get; set; }
        // load rebar elements from this statemet id
        public Guid MsrmntId { get; set; }
        // load from rebar elements of this sheet gid
        public Guid SheetId { get; set; }
        // optionally, load empty dataset including constraints only
        public bool LoadEmpty { get; set; }

        /// <summary>
        /// All ids start as Guid.Empty and LoadEmpty as false until set by the caller.
        /// </summary>
        public RebarElmntsLoadParams()
        {
        }
    }

}
