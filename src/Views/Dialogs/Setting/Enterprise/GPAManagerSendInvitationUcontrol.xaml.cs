/*
 * Gates sending an invitation on the view model's IsCanSendInvitation flag. Mouse presses on the
 * button are swallowed while sending is not allowed. Pressing Enter in the email box runs the send
 * command directly, going through the same flag and the command's CanExecute. The key handler is
 * attached in Loaded rather than in XAML.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAManagerSendInvitationUcontrol.xaml
    /// </summary>
    public partial class GPAManagerSendInvitationUcontrol : UserControl
    {
        public GPAManagerSendInvitationUcontrol()
        {
            InitializeComponent();
        }
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAManagerSendInvitationSettingViewModel viewModel)
            {
                // Marking the preview press handled stops it before the button can raise its
                // click.
                if (!viewModel.IsCanSendInvitation)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void TxtEmail_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            // Enter is consumed even when nothing is sent, so it never reaches the text box or its
            // ancestors.
            e.Handled = true;
            // A held-down Enter sends at most once, because auto-repeat keystrokes stop here.
            if (e.IsRepeat) return;

            var vm = this.DataContext as GPAManagerSendInvitationSettingViewModel;
            if (vm == null) return;

            // This repeats the check the button's mouse gate uses, and it runs before the
            // command's own CanExecute.
            if (!vm.IsCanSendInvitation) return;

            if (vm.SendInvitationConfirmCommand.CanExecute(null))
            {
                vm.SendInvitationConfirmCommand.Execute(null);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example after the control is re-added to the
            // tree; removing the handler first keeps exactly one subscription, so Enter does not
            // send twice.
            TxtEmail.PreviewKeyDown -= TxtEmail_PreviewKeyDown;
            TxtEmail.PreviewKeyDown += TxtEmail_PreviewKeyDown;
        }
    }
}
