/*
 * Builds the paid personal plan view from its markup; the code-behind keeps no state and handles
 * no events of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValleVia.Views.Controls.PlanBilling.Personal;

/// <summary>
/// Interaction logic for GPAPlanBillingPersonalPaidUControl.xaml
/// </summary>
public partial class GPAPlanBillingPersonalPaidUControl : UserControl
{
    public GPAPlanBillingPersonalPaidUControl()
    {
        InitializeComponent();
    }
}
