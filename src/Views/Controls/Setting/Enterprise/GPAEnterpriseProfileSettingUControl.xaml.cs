/*
 * Code-behind for a XAML user control whose only work is building the element tree declared in its
 * markup when the control is constructed.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAEnterpriseProfileSettingUControl.xaml
    /// </summary>
    public partial class GPAEnterpriseProfileSettingUControl : UserControl
    {
        public GPAEnterpriseProfileSettingUControl()
        {
            InitializeComponent();
        }
    }
}
