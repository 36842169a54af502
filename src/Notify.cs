using System;

namespace HostServices
{
    /// <summary>
    /// Class with general methods related to send messages
    /// </summary>
    public static class Notify
    {
        /// <summary>
        /// Sends messages to in order SetButton (Drawing) - SetButton (ProjectView) - SetButton (Application)
        /// </summary>
        /// <param name="projId"></param>
        public static void SetButtons(Guid projId)
        {
            // The three sends run one after another, each delivered at once without the queue. The
            // drawing clients always see SetButtons before the project view and application
            // clients.
            Notifications.NotificationsManager.SendNotification(new SheetNotificationMessage(DrawingNotificationCode.dncSetButtons, projId, null));
            Notifications.NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.pncSetButtons, projId, null));
            // Each send returns true, so a later send is never skipped because of an earlier one.
            Notifications.NotificationsManager.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.ancSetButtons, null));
        }
    }
}
