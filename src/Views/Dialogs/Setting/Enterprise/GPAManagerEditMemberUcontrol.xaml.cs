/*
 * Only loads the edit member layout from XAML; the imported service, enum and view model
 * namespaces go unused here.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAManagerEditMemberUcontrol.xaml
    /// </summary>
    public partial class GPAManagerEditMemberUcontrol : UserControl
    {
        public GPAManagerEditMemberUcontrol()
        {
            InitializeComponent();
        }
    }
}
