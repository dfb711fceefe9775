/*
 * WPF user control code-behind whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBillingV2.General;

public partial class GPAPlanPricingOverviewV2UControl : UserControl
{
    public GPAPlanPricingOverviewV2UControl()
    {
        InitializeComponent();
    }
}
