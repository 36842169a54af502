using System;

namespace HostServices.NotificationsManagement
{
    /// <summary>
    /// Holds data concerning a domain operation
    /// concerning a measurement
    /// </summary>
    public class pdncMeasurementUpdateInfoNU
    {
        /// <summary>
        /// This class is in the HostServices.NotificationsManagement namespace, not HostServices,
        /// so users need that namespace in scope.
        /// </summary>
        public object Msrmnt { get; set; }
        public Guid FocusToNodeId { get; set; }
        public object UndoInfo { get; set; }
    }
}
