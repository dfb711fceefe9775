/*
 * Only loads the plan billing filter layout from XAML; this code-behind has no event handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.PlanBilling
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingFilterUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingFilterUControl : UserControl
    {
        public GPAPlanBillingFilterUControl()
        {
            InitializeComponent();
        }
    }
}
