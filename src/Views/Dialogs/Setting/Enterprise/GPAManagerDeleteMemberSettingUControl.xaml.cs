/*
 * Only loads the delete member layout from XAML; the imported view model and helper namespaces are
 * not used here.
 */
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAManagerDeleteMemberSettingUControl.xaml
    /// </summary>
    public partial class GPAManagerDeleteMemberSettingUControl : UserControl
    {
        public GPAManagerDeleteMemberSettingUControl()
        {
            InitializeComponent();
        }
    }
}
