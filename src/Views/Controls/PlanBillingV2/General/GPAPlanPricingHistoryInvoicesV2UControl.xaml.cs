/*
 * Code-behind for a WPF user control; the constructor just builds the visual tree declared in
 * XAML.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBillingV2.General;

public partial class GPAPlanPricingHistoryInvoicesV2UControl : UserControl
{
    public GPAPlanPricingHistoryInvoicesV2UControl()
    {
        InitializeComponent();
    }
}
