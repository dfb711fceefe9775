/*
 * Only loads the plan billing edit layout from XAML; this code-behind has no event handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.PlanBilling
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEditUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEditUControl : UserControl
    {
        public GPAPlanBillingEditUControl()
        {
            InitializeComponent();
        }
    }
}
