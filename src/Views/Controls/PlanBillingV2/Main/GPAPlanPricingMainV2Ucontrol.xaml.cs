/*
 * WPF user control code-behind whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBillingV2.Main;

public partial class GPAPlanPricingMainV2Ucontrol : UserControl
{
    public GPAPlanPricingMainV2Ucontrol()
    {
        InitializeComponent();
    }
}
