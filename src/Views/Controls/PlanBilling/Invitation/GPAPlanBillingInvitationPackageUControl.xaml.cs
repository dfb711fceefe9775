/*
 * Code-behind that builds the control from its XAML and holds a click handler for the plan toggle,
 * which looks for the invitation package view model in DataContext.
 */
using ValleVia.ViewModels.Controls.PlanBilling.Invitation;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingInvitationPackageUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingInvitationPackageUControl : UserControl
    {
        public GPAPlanBillingInvitationPackageUControl()
        {
            InitializeComponent();
        }

        private void PlanToggle_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is GPAPlanBillingInvitationPackageViewModel vm)
            {
            }

        }
    }
}
