/*
 * Code-behind whose constructor only loads the control's XAML content; the class defines no
 * fields, events or other methods of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingPersonalInvitationPackageInfoUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingPersonalInvitationPackageInfoUControl : UserControl
    {
        public GPAPlanBillingPersonalInvitationPackageInfoUControl()
        {
            InitializeComponent();
        }
    }
}
