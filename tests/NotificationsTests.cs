/*
 * Tests a shared notification hub. Clients are registered in order and each message is handed to
 * them one by one, and a client returning false ends delivery of that message. Each test registers
 * fresh RecordingClient instances through Add, which keeps them so Dispose can unregister them and
 * reset the hub's static enable switch and disabled-code set. The assembly attribute turns off
 * parallel tests because every test uses the same static hub. Registering a client sends that
 * client a notice, so several tests clear its record before the part they check.
 */
using System;
using System.Collections.Generic;
using HostServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HostServices.Tests
{
    /// <summary>A client that records the codes it receives and can act on them.</summary>
    class RecordingClient : INotificationClient
    {
        /// <summary>
        /// Codes in arrival order, taken from CodeStr, including hub notices such as the one sent
        /// on registration.
        /// </summary>
        public List<string> Received = new List<string>();
        /// <summary>
        /// Sets the handler's return value; the default true lets delivery go on to later clients.
        /// </summary>
        public Func<INotificationMessage, bool> OnMessage = m => true;

        public bool HandleNotification(INotificationMessage message)
        {
            Received.Add(message.CodeStr());
            return OnMessage(message);
        }
    }

    public class NotificationsTests : IDisposable
    {
        /// <summary>
        /// Static, so every test shares this one hub.
        /// </summary>
        readonly INotificationManager hub = Notifications.NotificationsManager;
        readonly List<RecordingClient> clients = new List<RecordingClient>();

        /// <summary>
        /// A null argument keeps the default always-true behaviour; the client is kept in the list
        /// so Dispose removes it even when an assertion fails first.
        /// </summary>
        RecordingClient Add(Func<INotificationMessage, bool> onMessage = null)
        {
            var c = new RecordingClient();
            if (onMessage != null)
                c.OnMessage = onMessage;
            hub.AddNotificationClient(c);
            clients.Add(c);
            return c;
        }

        public void Dispose()
        {
            // Removed last first, so that the hub's freed places are taken again in the order
            // clients are added, which is the order of delivery.
            for (int i = clients.Count - 1; i >= 0; i--)
                hub.RemoveNotificationClient(clients[i]);
            // Reset so that a test which silences messages does not silence the tests after it.
            NotificationManager.NotificationManagerEnabled = true;
            NotificationManager.NotificationMessagesDisabled.Clear();
        }

        [Fact]
        public void ClientsAreAddedNotifiedAndRemovedWithTheirNotices()
        {
            var a = Add();
            // Same client registered twice: the expected record holds one added notice and one
            // Refresh, so the duplicate neither notifies nor doubles delivery.
            hub.AddNotificationClient(a);
            hub.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.Refresh, null));
            hub.RemoveNotificationClient(a);
            // Sent after removal, so it must not show up in a's record.
            hub.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.lncClearTables, null));

            Assert.Equal(new[] { "nmncClientAdded", "Refresh", "nmncRemovingClient" }, a.Received);
        }

        [Fact]
        public void ClientReturningFalseStopsDeliveryToLaterClients()
        {
            // Returns false only for application messages, so ancSetButtons stops here while other
            // messages still pass on.
            var first = Add(m => !(m is ApplicationNotificationMessage));
            var second = Add();
            // Drops the registration notice, leaving only what this test sends.
            second.Received.Clear();

            hub.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancSetButtons, null));

            Assert.Contains("ancSetButtons", first.Received);
            Assert.Empty(second.Received);
        }

        [Fact]
        public void MessageQueuedFromHandlerWaitsForTheOuterSend()
        {
            var order = new List<string>();
            Add(m =>
            {
                if (m.CodeStr() == "ancProjectOpened")
                {
                    // Sent with true, this one waits for the outer send; the next send has no
                    // flag, goes out at once and reaches the second client before ancProjectOpened
                    // does.
                    hub.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancRefreshCaption, null), true);
                    hub.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancSetButtons, null));
                }
                // queued while the queue is being delivered: delivered after it, not lost
                if (m.CodeStr() == "ancRefreshCaption")
                    hub.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancCloseMainForm, null), true);
                return true;
            });
            Add(m => { order.Add(m.CodeStr()); return true; });
            // Removes the registration notice the recorder got when it was added.
            order.Clear();

            // Trace: the first client gets ancProjectOpened and passes ancSetButtons straight to
            // the recorder, then the recorder gets ancProjectOpened, then the queued
            // ancRefreshCaption, and last the ancCloseMainForm queued while handling it.
            hub.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancProjectOpened, null), true);

            Assert.Equal(new[] { "ancSetButtons", "ancProjectOpened", "ancRefreshCaption", "ancCloseMainForm" }, order);
        }

        [Fact]
        public void DisabledCodesAndTheGlobalSwitchStopMessages()
        {
            var c = Add();
            c.Received.Clear();
            // Codes are disabled by their CodeStr text; lncClearTables is not listed and still
            // arrives.
            NotificationManager.NotificationMessagesDisabled.Add("Refresh");
            hub.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.Refresh, null));
            hub.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.lncClearTables, null));
            // With the global switch off, even a code missing from the disabled set is dropped.
            NotificationManager.NotificationManagerEnabled = false;
            hub.SendNotification(new LibraryNotificationMessage(LibraryNotificationCode.AskLibData, null));

            Assert.Equal(new[] { "lncClearTables" }, c.Received);
        }

        [Fact]
        public void GetDataReturnsTheFirstAnswerAndStopsAtAFalseClient()
        {
            // Sets RetData only for ancProjectNew, and stops delivery for hancOpenMainForm.
            Add(m =>
            {
                if (m.CodeStr() == "ancProjectNew")
                    m.RetData = "first";
                return m.CodeStr() != "hancOpenMainForm";
            });
            Add(m => { m.RetData = "second"; return true; });

            // Both clients answer ancProjectNew, and the result is the first client's value.
            Assert.Equal("first", hub.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ancProjectNew, null)));
            Assert.Equal("second", hub.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ancRefreshCaption, null)));
            // The first client returns false before any client sets RetData, so the call yields
            // null.
            Assert.Null(hub.GetData(new HostAppNotificationMessage(HostAppNotificationCode.hancOpenMainForm, null)));
        }

        [Fact]
        public void SetButtonsSendsDrawingProjectViewAndApplicationMessagesInOrder()
        {
            var c = Add();
            c.Received.Clear();
            // One call yields three messages in a fixed order: drawing, then project view, then
            // application.
            Notify.SetButtons(Guid.NewGuid());
            Assert.Equal(new[] { "dncSetButtons", "pncSetButtons", "ancSetButtons" }, c.Received);
        }
    }
}
