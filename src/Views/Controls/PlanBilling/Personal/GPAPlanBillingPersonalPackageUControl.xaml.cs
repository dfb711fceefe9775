/*
 * Turns clicks on the two plan radio buttons into the view model's IsPayAsSignPlan flag: the
 * individual button sets it false and the pay-as-you-sign button sets it true.
 */
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValleVia.Views.Controls.PlanBilling.Personal;

/// <summary>
/// Interaction logic for GPAPlanBillingPersonalPackageUControl.xaml
/// </summary>
public partial class GPAPlanBillingPersonalPackageUControl : UserControl
{
    public GPAPlanBillingPersonalPackageUControl()
    {
        InitializeComponent();
    }

    private void RadioBtnIndividual_Click(object sender, RoutedEventArgs e)
    {
        // A null DataContext, or one of another type, makes the click change nothing.
        if (DataContext is GPAPlanBillingPersonalPackageViewModel vm)
        {
            vm.IsPayAsSignPlan = false;
        }
    }

    private void RadioBtnPayAsYouSign_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is GPAPlanBillingPersonalPackageViewModel vm)
        {
            vm.IsPayAsSignPlan = true;
        }
    }
}
