/*
 * Code-behind limited to a constructor that loads the control's XAML content; it holds no fields
 * and handles no events.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingPersonalInvitationPaymentUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingPersonalInvitationPaymentUControl : UserControl
    {
        public GPAPlanBillingPersonalInvitationPaymentUControl()
        {
            InitializeComponent();
        }
    }
}
