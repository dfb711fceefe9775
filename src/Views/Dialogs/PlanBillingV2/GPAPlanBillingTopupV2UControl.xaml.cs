/*
 * Code-behind that blocks presses on the confirm button while the GPAPlanBillingTopupV2ViewModel
 * in DataContext reports it cannot confirm.
 */
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.PlanBillingV2
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingTopupV2UControl.xaml
    /// </summary>
    public partial class GPAPlanBillingTopupV2UControl : UserControl
    {
        public GPAPlanBillingTopupV2UControl()
        {
            this.InitializeComponent();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            GPAPlanBillingTopupV2ViewModel planBillingTopViewModel = this.DataContext as GPAPlanBillingTopupV2ViewModel;
            if (planBillingTopViewModel != null)
            {
                bool? bCanTopup = planBillingTopViewModel.CanConfirm;
                // `==` binds tighter than `??`, so this reads as `(!bCanTopup) ?? false`. The
                // press is blocked only when CanConfirm is false, and null lets it through.
                if (!bCanTopup ?? false == true)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
