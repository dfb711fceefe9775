/*
 * Code-behind for a WPF plan-detail control. The constructor loads the XAML, and the Loaded
 * handler takes no action.
 */
using System.Windows;
using System.Windows.Controls;
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;

namespace ValleVia.Views.Controls.PlanBillingV2.General.PlanDetail;

public partial class GPAPlanPricingPlanDetailNewUControl : UserControl
{
    public GPAPlanPricingPlanDetailNewUControl()
    {
        InitializeComponent();
    }
    
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
