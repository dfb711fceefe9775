/*
 * Code-behind for a WPF plan-detail control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBillingV2.General.PlanDetail;

public partial class GPAPlanPricingPlanDetailDowngradeUControl : UserControl
{
    public GPAPlanPricingPlanDetailDowngradeUControl()
    {
        InitializeComponent();
    }
}
