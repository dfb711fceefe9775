using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.WebSocket.Payload.Request.Gov;

namespace ValleVia.Models.Bases
{
    /// <summary>
    /// The state of the main window that every screen shares: its title bar, the notifications
    /// and a sign request from a web portal that waits for the sign-in.
    /// </summary>
    public partial class GPABaseAppModel : ObservableObject
    {
        public static GPABaseAppModel Instance { get; } = new GPABaseAppModel();

        [ObservableProperty]
        private string _windowTitle = string.Empty;

        [ObservableProperty]
        private bool _isBackButtonVisible;

        [ObservableProperty]
        private bool _isSwapRoleButtonVisible;

        [ObservableProperty]
        private Thickness _titleTextMargin;

        [ObservableProperty]
        private double _windowWidthChanged;

        /// <summary>
        /// The notifications service's own list, so both names show the same notifications.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPANotificationModel> _notifications = GPANotificationsService.Instance.Notifications;

        [ObservableProperty]
        private bool _isShowValueBadgeNotify;

        [ObservableProperty]
        private bool _needToSignGov;

        [ObservableProperty]
        private GPAWebSocketGovBaseReq? _webSocketGovBaseReq;

        /// <summary>
        /// The badge shows while a notification is still unread.
        /// </summary>
        public void RefreshValueBadgeNotify()
        {
            IsShowValueBadgeNotify = Notifications.Any(notification => notification.IsNew);
        }
    }
}
