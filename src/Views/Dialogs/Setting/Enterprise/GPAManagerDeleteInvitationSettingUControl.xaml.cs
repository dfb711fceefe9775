/*
 * Only loads the delete invitation layout from XAML; the imported view model and helper namespaces
 * are not used in this code-behind.
 */
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAManagerDeleteInvitationSettingUControl.xaml
    /// </summary>
    public partial class GPAManagerDeleteInvitationSettingUControl : UserControl
    {
        public GPAManagerDeleteInvitationSettingUControl()
        {
            InitializeComponent();
        }
    }
}
