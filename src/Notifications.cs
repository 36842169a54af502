using System;
using System.Collections.Generic;
using System.Linq;

namespace HostServices
{
    /// <summary>
    /// Static class that encapsulate NotificaionManager instance
    /// </summary>
    public static class Notifications
    {
        /// <summary>
        /// One manager is created when the type is first used, and every caller of
        /// NotificationsManager shares it along with its clients and queue.
        /// </summary>
        private static INotificationManager m_NotificationsManager = new NotificationManager();
        /// <summary>
        /// Gets the Instance of the NotificationManager in use
        /// </summary>
        public static INotificationManager NotificationsManager { get => m_NotificationsManager; }
    }
    /// <summary>
    /// Notification sending mechanism that allows centralized, loosely coupled
    /// communication between clients
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Each client is keyed by an id from m_ClientsId, so finding a client by value needs a
        /// linear search.
        /// </summary>
        private Dictionary<ulong, INotificationClient> m_NotificationClients = new Dictionary<ulong, INotificationClient>();
        /// <summary>
        /// Ids only grow and are never reused after a removal. A ulong will not wrap in practice.
        /// </summary>
        private ulong m_ClientsId = 0; // id associated with each client           

        /// <summary>
        /// Adds a new notification client
        /// </summary>
        /// <param name="client"></param>
        public void AddNotificationClient(INotificationClient client)
        {
            if (client == null) return;
            // Adding a client that is already registered does nothing and sends no nmncClientAdded
            // notice.
            if (m_NotificationClients.ContainsValue(client))
                return;
            m_ClientsId++;
            m_NotificationClients.Add(m_ClientsId, client);
            // The client is stored before this send, so the new client receives its own
            // nmncClientAdded notice. The send goes through the shared instance, so the enabled
            // flag and the disabled list still apply to it.
            Notifications.NotificationsManager.SendNotification(new NotificationManagerNotificationMessage(NotificationManagerNotificationCode.nmncClientAdded, client));
        }

        /// <summary>
        /// Removes a notification client
        /// </summary>
        /// <param name="client"></param>
        public void RemoveNotificationClient(INotificationClient client)
        {
            if (client == null) return;
            if (m_NotificationClients.ContainsValue(client))
            {
                try
                {
                    // The duplicate check in AddNotificationClient keeps a client under one key,
                    // so Single finds exactly one match.
                    ulong id = m_NotificationClients.Single(x => x.Value == client).Key;
                    // The notice goes out before removal, so the departing client also receives
                    // nmncRemovingClient. If a handler throws, the client is still removed and the
                    // catch swallows the error.
                    try
                    {
                        Notifications.NotificationsManager.SendNotification(new NotificationManagerNotificationMessage(NotificationManagerNotificationCode.nmncRemovingClient, client));
                    }
                    finally
                    {
                        m_NotificationClients.Remove(id);
                    }
                }
                catch { }
            }
        }

        // List used when notifications are sent while an other notification is in process
        private List<INotificationMessage> NotificationMessagesQueue = new List<INotificationMessage>();
        //Is incremented/decremented each time a message is sent
        // decremented when one message is processed
        private int SendingNotificationCntr = 0;
        /// <summary>
        /// Enables or disables the notifications
        /// </summary>
        public static bool NotificationManagerEnabled = true;

        /// <summary>
        /// List off disabled messages
        /// </summary>
        public static List<string> NotificationMessagesDisabled = new List<string>();
        // Sends a notification to all the clients
        private void SendNotificationToClients(INotificationMessage message)
        {
            // a list whith the clients IDs is build
            var keys = m_NotificationClients.Keys.ToArray();
            // The loop walks a snapshot of the keys, so handlers can add or remove clients during
            // dispatch. Clients removed mid-loop are skipped by TryGetValue. Clients added
            // mid-loop do not receive this message.
            for (int j = 0; j < keys.Length; j++)
            {
                INotificationClient client = null;
                // A client that returns false stops delivery to the remaining clients. That result
                // is not passed back to SendNotification.
                if (m_NotificationClients.TryGetValue(keys[j], out client))
                    if (client.HandleNotification(message) == false) return;
            }
        }

        /// <summary>
        /// Sends a Notification
        /// </summary>
        /// <param name="message">message to send is an instance of class deriving from INotificationMessage</param>
        /// <returns>
        ///  True or False, depending of the results returned by the client who processed the message
        /// </returns>
        public bool SendNotification(INotificationMessage message)
        {
            // With addToQueue false, a message sent from inside a handler is delivered at once,
            // nested within the current dispatch.
            return SendNotification(message, false);
        }
        /// <summary>
        /// Sends a Notification setting the processing at once or not processing if a message is been processed
        /// </summary>
        /// <param name="message">message to send is an instance of class deriving from INotificationMessage</param>
        /// <param name="addToQueue">True if we want the message to be queued in the case all the queue processing system is busy.</param>
        /// <returns>
        ///  True or False, depending of the results returned by the client who processed the message
        /// </returns>
        public bool SendNotification(INotificationMessage message, bool addToQueue)
        {
            // if notifications are disabled returns true and nothing is made else
            if (!NotificationManagerEnabled) return true;
            // if disabled message do the same as the above comment on NotificationManagerEnabled
            foreach (string msg in NotificationMessagesDisabled)
                if (msg == message.CodeStr()) return true;

            // A message is queued only when a send is already in progress. At the top level it is
            // always delivered immediately, even with addToQueue set.
            if (addToQueue && SendingNotificationCntr > 0)
            { // Indicate that add the message to the queue if there is a process  in progress
                NotificationMessagesQueue.Add(message);
                return true;
            }
            //else sends the message AND the messages in the QEUEUE
            try
            {
                //indicates so
                SendingNotificationCntr++;
                //send the message
                SendNotificationToClients(message);
                // A counter of 1 means this is the outermost send, so only that call drains the
                // queue.
                if (SendingNotificationCntr == 1)
                { //unless this is a recursive processing (only for queued messages)
                    //Process the queued messages
                    if (NotificationMessagesQueue.Count > 0)
                        try
                        {
                            // Queued messages are delivered after the message that was being
                            // handled, in the order they were queued, including those queued
                            // while the queue is delivered.
                            for (int i = 0; i < NotificationMessagesQueue.Count; i++)
                                SendNotificationToClients(NotificationMessagesQueue[i]);
                        }
                        finally
                        {
                            // The queue is cleared even when a handler throws, so queued messages
                            // not yet delivered are dropped.
                            NotificationMessagesQueue.Clear();
                        }
                }
            }
            finally
            {
                // The finally block keeps the counter balanced when a handler throws, so later
                // sends are not all queued.
                SendingNotificationCntr--;
            }
            // The result is always true, whatever the clients return or whether the message was
            // skipped.
            return true;
        }

        /// <summary>
        /// Special function to obtain a data value from a client
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public object GetData(INotificationMessage message)
        {
            // GetData ignores NotificationManagerEnabled and NotificationMessagesDisabled. It also
            // neither uses nor drains the queue.
            var keys = m_NotificationClients.Keys.ToArray();
            for (int j = 0; j < keys.Length; j++)
            {
                INotificationClient client = null;
                if (m_NotificationClients.TryGetValue(keys[j], out client))
                {
                    // A false return ends the search, even if a later client could have answered.
                    if (client.HandleNotification(message) == false)
                    {
                        break;
                    }
                    // The first client that leaves a non-null RetData wins. If RetData is already
                    // set on entry, the value comes back after the first client that returns true.
                    if (message.RetData != null) return message.RetData;
                }
            }
            // Null is returned when there are no clients or no client answered.
            return null;
        }
    }
    /// <summary>
    /// Indicates the code of the message sent, so the receiver
    /// should distinguish between the different actions
    ///. 0 - 15
    /// </summary>
    [Flags]
    public enum NotificationManagerNotificationCode
    {
        /// <summary>
        /// None operation code which does nothing. Code=0
        /// </summary>
        nmncNone = 0,
        /// <summary>
        /// CodeStr returns the enum name, such as "nmncClientAdded". That name is the text
        /// NotificationMessagesDisabled must contain to suppress this notice.
        /// </summary>
        nmncClientAdded = 1, //Code=1
        nmncRemovingClient = 2, //Code=2
    }
    /// <summary>
    /// Represents a Notification message use by NotificationManager's SendNotification method
    /// </summary>
    public class NotificationManagerNotificationMessage : INotificationMessage
    {
        private NotificationManagerNotificationCode m_Code;
        private object m_Data;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="data"></param>
        public NotificationManagerNotificationMessage(NotificationManagerNotificationCode code, object data)
        {
            m_Code = code;
            m_Data = data;
        }
        /// <summary>
        /// The returned name is compared exactly against NotificationMessagesDisabled. A combined
        /// flags value yields a comma-separated name, such as "nmncClientAdded,
        /// nmncRemovingClient", which only an identical entry disables.
        /// </summary>
        public string CodeStr()
        {
            return m_Code.ToString();
        }
        /// <summary>
        /// Gets / Sets  the code of the message
        /// </summary>
        public NotificationManagerNotificationCode Code { get => m_Code; set => m_Code = value; }
        /// <summary>
        /// Gets / Sets the data object
        /// </summary>
        public object Data { get => m_Data; set => m_Data = value; }
        /// <summary>
        /// Gets / Sets  a data value that will be filled by
        /// the receiving client
        /// </summary>
        public object RetData { get; set; }

    }
}
