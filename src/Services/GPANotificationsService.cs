using System.Collections.ObjectModel;
using ValleVia.Models.Generals;

namespace ValleVia.Services
{
    /// <summary>
    /// The notifications of the signed-in user (certificates, invitations, system), newest first.
    /// </summary>
    public class GPANotificationsService
    {
        public static GPANotificationsService Instance { get; } = new GPANotificationsService();

        public ObservableCollection<GPANotificationModel> Notifications { get; } = new();

        public void Add(GPANotificationModel notification)
        {
            // Builds the texts from the keys, with the certificate, amount, version or inviter filled in.
            notification.RefreshLanguage();
            Notifications.Insert(0, notification);
        }

        public void MarkAsRead(GPANotificationModel notification)
        {
            notification.IsNew = false;
        }

        public void Remove(GPANotificationModel notification)
        {
            Notifications.Remove(notification);
        }
    }
}
