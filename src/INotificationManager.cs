namespace HostServices
{
    /// <summary>
    /// Interface that represents the different methods to administrate a
    /// notification center that sends messages to different clients
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Adds a client that wants to receive notifications
        /// </summary>
        /// <param name="client">client that wants to receive notifications</param>
        void AddNotificationClient(INotificationClient client);
        /// <summary>
        /// Remove a client that not wants to receive notifications anymore
        /// </summary>
        /// <param name="client"></param>
        void RemoveNotificationClient(INotificationClient client);

        /// <summary>
        /// Sends a notification
        /// </summary>
        /// <param name="message">message to send is an instance of class deriving from INotificationMessage</param>
        /// <returns>True or False, depending of the results returned by the client who processed the message</returns>
        bool SendNotification(INotificationMessage message);
        /// <summary>
        /// Sends a Notification setting the processing at once or not processing if a message is been processed
        /// </summary>
        /// <param name="message">message to send is an instance of class deriving from INotificationMessage</param>
        /// <param name="addToQueue">True if we want the message to be queued in the case all the queue processing system is busy.</param>
        /// <returns>
        ///  True or False, depending of the results returned by the client who processed the message
        /// </returns>
        bool SendNotification(INotificationMessage message, bool addToQueue);

        /// <summary>
        /// Special function to obtain a data value from a client
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        object GetData(INotificationMessage message);
    }
}
