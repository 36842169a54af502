namespace HostServices
{
    /// <summary>
    /// Represents an interface for generic notifications messages
    /// </summary>
    public interface INotificationMessage
    {
        /// <summary>
        /// Gets the code of a message sent
        /// </summary>
        /// <returns></returns>
        string CodeStr();
        /// <summary>
        /// Gets / Sets a value that the client who will recives the message will set.
        /// </summary>
        object RetData { get; set; }
    }
}
