/*
 * Builds the paid enterprise invitation view from its markup through InitializeComponent; the
 * code-behind keeps no state and handles no events of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValleVia.Views.Controls.PlanBilling.Invitation;

/// <summary>
/// Interaction logic for GPAPlanBillingEnterpriseInvitationPaidUControl.xaml
/// </summary>
public partial class GPAPlanBillingEnterpriseInvitationPaidUControl : UserControl
{
    public GPAPlanBillingEnterpriseInvitationPaidUControl()
    {
        InitializeComponent();
    }
}
