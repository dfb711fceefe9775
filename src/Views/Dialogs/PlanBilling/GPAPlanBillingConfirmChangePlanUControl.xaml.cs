/*
 * Loads the confirm change plan layout from its XAML and defines no handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.PlanBilling
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingConfirmChangePlanUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingConfirmChangePlanUControl : UserControl
    {
        public GPAPlanBillingConfirmChangePlanUControl()
        {
            InitializeComponent();
        }
    }
}
