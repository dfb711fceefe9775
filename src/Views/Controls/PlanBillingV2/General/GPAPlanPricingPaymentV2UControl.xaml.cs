/*
 * Code-behind for a WPF payment control that forwards user actions to its bound
 * GPAPlanPricingPaymentV2ViewModel. Picking a bank from the open drop-down makes the view model
 * refresh its QR code. A mouse press on the download button is stopped while the view model
 * reports the QR as expired. Otherwise a click asks the view model to download the
 * StackPanelQRCode element. Each handler that does work catches exceptions and logs them through
 * this type's logger instead of letting them reach the UI.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValleVia.Helpers;
using ValleVia.Models.Payment;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using log4net;

namespace ValleVia.Views.Controls.PlanBillingV2.General;

public partial class GPAPlanPricingPaymentV2UControl : UserControl
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPaymentV2UControl)));

    public GPAPlanPricingPaymentV2UControl()
    {
        InitializeComponent();
    }

    private void CmbBankInfo_DropDownClosed(object? sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private async void CmbBankInfo_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Selection changes made while the list is closed, such as those made by code or
            // bindings, return here, so only a pick from the open drop-down refreshes the QR. A
            // sender that is not a ComboBox does not take this early return.
            if (sender is ComboBox cb && cb.IsDropDownOpen==false)
            {
                return;
            }

            GPAPaymentInformations paymentInfoNew;
            // Only the first added item is used, and nothing happens if it is not a
            // GPAPaymentInformations.
            if (e.AddedItems.Count > 0 && (paymentInfoNew = e.AddedItems[0] as GPAPaymentInformations) is not null)
            {
                Logger.Debug("BANK SELECTED " + paymentInfoNew.BankName);

                var dataContext = this.DataContext;
                if (dataContext is GPAPlanPricingPaymentV2ViewModel vm)
                {
                    await vm.RefreshQR();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private void BtnDownload_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var vm = DataContext as GPAPlanPricingPaymentV2ViewModel;
            // Marking the tunnelling press as handled keeps the mouse from activating the button,
            // so no Click follows for an expired QR. A null IsQrExpired counts as not expired.
            if (vm != null && vm.IsQrExpired.HasValue && vm.IsQrExpired.Value)
            {
                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private void BtnDownload_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var vm = DataContext as GPAPlanPricingPaymentV2ViewModel;
            if (vm != null)
            {
                vm.DownloadQrCommand.Execute(StackPanelQRCode);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
}
