/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;

namespace ValleVia.Views.Controls.PlanBillingV2.General;

public partial class GPAPlanPricingCalculatorTopupSignatureV2UControl : UserControl
{
    public GPAPlanPricingCalculatorTopupSignatureV2UControl()
    {
        InitializeComponent();
    }
}
