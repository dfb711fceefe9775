/*
 * Code-behind for a WPF user control whose handlers block button presses the view model does not
 * currently allow. Each handler only acts when DataContext is a
 * GPAPlanPricingEnterpriseSelectedV2ViewModel. Otherwise the event passes through untouched. Three
 * handlers use the tunneling PreviewMouseDown, where setting e.Handled stops the mouse press
 * before the button sees it. The back button's Click handler marks the routed event handled so
 * elements further up do not receive it.
 */
using ValleVia.Enums;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Controls.PlanBillingV2.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanPricingEnterpriseSelectedV2UControl.xaml
    /// </summary>
    public partial class GPAPlanPricingEnterpriseSelectedV2UControl : UserControl
    {
        public GPAPlanPricingEnterpriseSelectedV2UControl()
        {
            InitializeComponent();
        }

        private void BtnSyncTaxInfo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAPlanPricingEnterpriseSelectedV2ViewModel viewModel)
            {
                // Blocks the tax sync when there is no tax code, or while IsGettingInformation is
                // true (a sync already running), so two requests do not overlap.
                if (!viewModel.HasTaxCode || viewModel.IsGettingInformation)
                {
                    e.Handled = true;
                }
            }
        }

        private void BtnSubmitPayPaymentInfo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAPlanPricingEnterpriseSelectedV2ViewModel viewModel)
            {
                if (!viewModel.IsAllowSubmit)
                {
                    e.Handled = true;
                }
            }
        }

        private void BtnBackPaymentInfo_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is GPAPlanPricingEnterpriseSelectedV2ViewModel viewModel)
            {
                // While information is loading, the click is marked handled. Bubbling Click
                // handlers on ancestors then do not run.
                if (viewModel.IsGettingInformation)
                {
                    e.Handled = true;
                }
            }
        }

        private void BtnApplyPromoCode_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAPlanPricingEnterpriseSelectedV2ViewModel viewModel)
            {
                // An empty or null PromoCode cancels the press, so apply never runs with nothing
                // to apply.
                if (string.IsNullOrEmpty(viewModel.PromoCode))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
