/*
 * Code-behind with no state, handlers or methods besides the constructor, which builds the
 * control's content from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEnterprisePaymentUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEnterprisePaymentUControl : UserControl
    {
        public GPAPlanBillingEnterprisePaymentUControl()
        {
            InitializeComponent();
        }
     
    }
}
