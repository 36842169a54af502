namespace HostServices
{
    /// <summary>
    /// The kind of a notification client.
    /// </summary>
    public enum NotificationClientClass
    {
        Library
    }
}
