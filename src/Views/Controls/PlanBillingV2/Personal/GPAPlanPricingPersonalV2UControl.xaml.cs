/*
 * Code-behind for a WPF personal-plan control. Once it is loaded, it waits two seconds and then
 * awaits GPAHelper.CloseLoadingAsync, so that call never comes earlier than two seconds after
 * Loaded fires.
 */
using System.Windows;
using System.Windows.Controls;
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.PlanBillingV2.Personal;

public partial class GPAPlanPricingPersonalV2UControl : UserControl
{
    public GPAPlanPricingPersonalV2UControl()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await Task.Delay(2000);
        await GPAHelper.CloseLoadingAsync();
    }
}
