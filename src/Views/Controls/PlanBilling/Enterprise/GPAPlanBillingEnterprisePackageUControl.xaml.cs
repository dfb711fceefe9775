/*
 * Code-behind that maps two click handlers onto one view model flag: the individual handler sets
 * IsPayAsSignPlan to false and the pay-as-you-sign handler sets it to true, so the latest click
 * decides.
 */
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEnterprisePackageUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEnterprisePackageUControl : UserControl
    {
        public GPAPlanBillingEnterprisePackageUControl()
        {
            InitializeComponent();
        }

        private void RadioBtnIndividual_Click(object sender, RoutedEventArgs e)
        {
            // When DataContext is null or another type, the pattern match fails and the click
            // changes nothing.
            if (DataContext is GPAPlanBillingEnterprisePackageViewModel vm)
            {
                vm.IsPayAsSignPlan = false;
            }
        }

        private void RadioBtnPayAsYouSign_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is GPAPlanBillingEnterprisePackageViewModel vm)
            {
                vm.IsPayAsSignPlan = true;
            }
        }
    }
}
