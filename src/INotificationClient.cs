namespace HostServices
{
    /// <summary>
    /// Represents a class that can use the NotificationManager notification system
    /// </summary>
    public interface INotificationClient
    {
        /// <summary>
        /// Receives a different notification that was sent by others clients or services
        /// </summary>
        /// <param name="message">Notification message sent to the receiving client</param>
        /// 
        ///<returns  cref="bool">Indicates wether the Notification Process should keep sending or aborted the process</returns>
        bool HandleNotification(INotificationMessage message);
    }
}
