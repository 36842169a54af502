using System;

namespace HostServices
{
    /// <summary>
    /// Holds data to load measurements
    /// </summary>
    public class MeasurementsLoadParams
    {
        /// <summary>
        /// Gets / Sets Id of the measurement that represents the root of the tree
        /// </summary>
        public Guid RootMsrmntId { get; set; }
        /// <summary>
        /// Gets / Sets Id of the measurement to load
        /// </summary>
        public Guid MsrmntId { get; set; }
        /// <summary>
        /// Gets / Sets Indicates the kind of measurements group to load
        /// </summary>
        public int MsrmntsGroupId { get; set; }
        /// <summary>
        /// Gets / Sets Id of the work package where you want to load the measurements from
        /// </summary>
        public Guid WPId { get; set; }
        /// <summary>
        /// Gets / Sets id of (parent)measurement element where you wisht to load the measurements from
        /// </summary>
        public Guid ParentId { get; set; }
        /// <summary>
        /// Gets / Sets the kind of measurements we want to load
        /// </summary>
        public int[] MsrmntType { get; set; }
        /// <summary>
        /// Gets / Sets the intention to load the current view empty...for dummy empty loads
        /// </summary>
        public bool LoadEmpty { get; set; }
        /// <summary>
        ///  Gets / Sets which particular fields to be loaded, comma separated
        /// </summary>
        public string FieldsToLoad { get; set; }
    }
}
