/*
 * Code-behind that gates two buttons on view model state through preview mouse-down handlers:
 * marking the event handled stops the press before the button acts, so submission needs CanSubmit
 * and promo application needs PromoCode.
 */
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Controls.PlanBillingV2.Personal
{
    /// <summary>
    /// Interaction logic for GPAPlanPricingPersonalSelectedV2UControl.xaml
    /// </summary>
    public partial class GPAPlanPricingPersonalSelectedV2UControl : UserControl
    {

        /// <summary>
        /// The logger is per instance, not static, and is named from this control's type.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPersonalSelectedV2UControl)));
        public GPAPlanPricingPersonalSelectedV2UControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tunnelling handler that runs before the button sees the press; without a matching view
        /// model, the press passes unchanged.
        /// </summary>
        private void BtnSubmitPayPaymentInfo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAPlanPricingPersonalSelectedV2ViewModel vm)
            {
                // Only allow payment submission if payment status has been checked.
                if(vm.CanSubmit is false)
                {
                    // Handled
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// IsNullOrEmpty blocks null and empty text, but a code of only spaces is not empty and
        /// lets the press through.
        /// </summary>
        private void BtnApplyPromoCode_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAPlanPricingPersonalSelectedV2ViewModel vm)
            {
                // Only allow applying a promo code once one has been entered.
                if (string.IsNullOrEmpty(vm.PromoCode))
                {
                    // Handled
                    e.Handled = true;
                }
            }
        }
    }
}
