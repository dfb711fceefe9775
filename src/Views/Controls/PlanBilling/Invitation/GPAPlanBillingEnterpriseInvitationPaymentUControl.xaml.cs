/*
 * Code-behind that does nothing beyond its constructor, which loads the control's XAML content; it
 * keeps no fields and handles no events.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEnterpriseInvitationPaymentUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEnterpriseInvitationPaymentUControl : UserControl
    {
        public GPAPlanBillingEnterpriseInvitationPaymentUControl()
        {
            InitializeComponent();
        }
    }
}
