/*
 * Code-behind whose only work is building the control's XAML-defined content when it is
 * constructed; it adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEnterprisePackageInfoUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEnterprisePackageInfoUControl : UserControl
    {
        public GPAPlanBillingEnterprisePackageInfoUControl()
        {
            InitializeComponent();
        }
    }
}
