/*
 * Code-behind that only builds the control from its XAML in the constructor, with no state or
 * event handling of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingPersonalInvitationPaidUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingPersonalInvitationPaidUControl : UserControl
    {
        public GPAPlanBillingPersonalInvitationPaidUControl()
        {
            InitializeComponent();
        }
    }
}
