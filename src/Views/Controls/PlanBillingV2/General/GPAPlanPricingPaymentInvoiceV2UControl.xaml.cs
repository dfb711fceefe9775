/*
 * Code-behind for a WPF user control that hands its download button click to the bound
 * GPAPlanPricingPaymentInvoiceV2ViewModel. The CardPaymentInvoice element declared in XAML is
 * passed as the command parameter.
 */
using System.Windows;
using System.Windows.Controls;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;

namespace ValleVia.Views.Controls.PlanBillingV2.General;

public partial class GPAPlanPricingPaymentInvoiceV2UControl : UserControl
{
    public GPAPlanPricingPaymentInvoiceV2UControl()
    {
        InitializeComponent();
    }

    private void BtnDownloadInvoice_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // When the DataContext is not this view model, for example before binding, the click
            // does nothing.
            if (DataContext is GPAPlanPricingPaymentInvoiceV2ViewModel vm)
            {
                vm.DownloadBillCommand.Execute(CardPaymentInvoice);
            }
        }
        catch (Exception ex)
        {
            // Ignored
        }
    }
}
