/*
 * Builds the enterprise invitation package-info view from its markup; the code-behind adds no
 * handlers, fields or logic, so all display and behaviour come from the markup.
 */
using ValleVia.Services;
using ValleVia.ViewModels.Controls.PlanBilling.Invitation;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation;

/// <summary>
/// Interaction logic for GPAPlanBillingEnterpriseInvitationPackageInfoUControl.xaml
/// </summary>
public partial class GPAPlanBillingEnterpriseInvitationPackageInfoUControl : UserControl
{
    public GPAPlanBillingEnterpriseInvitationPackageInfoUControl()
    {
        InitializeComponent();
    }
}
