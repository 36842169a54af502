using System;

namespace HostServices
{
    /// <summary>
    /// Base Interface of all Actions
    /// </summary>
    public interface IBaseAction
    {
        /// <summary>
        /// Gets/Sets A unique number that is used to track an action flow
        /// </summary>
        Guid OperationId { get; set; }
        /// <summary>
        /// Indicates if the data can be changed or modified or not
        /// </summary>
        bool DataLocked { get; }
        /// <summary>
        /// Indicates that the user tried to change data and what the data is locked.
        /// </summary>
        void WarnIfDataNotEditable();
    }
}
