/*
 * Wires the payment view's buttons to GPAPaymentViewModel: the download button runs
 * DownloadQrCommand with the QR-and-amount panel as parameter, and presses on it are swallowed
 * once the QR has expired.
 */
using ValleVia.ViewModels.General;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPAPaymentUControl.xaml
/// </summary>
public partial class GPAPaymentUControl : UserControl
{
    public GPAPaymentUControl()
    {
        InitializeComponent();
    }


    private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Handling the tunnelling press stops the wired button from reacting to it.
        e.Handled = true;
    }

    private void BtnDownload_Click(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is GPAPaymentViewModel viewModel)
        {
            viewModel.DownloadQrCommand.Execute(this.StackPanelQRAndAmount);
        }
    }

    private void BtnDownload_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (this.DataContext is GPAPaymentViewModel viewModel)
        {
            // A null IsQrExpired counts as not expired.
            if (viewModel.IsQrExpired.HasValue && viewModel.IsQrExpired.Value)
            {
                e.Handled = true;
            }
        }
    }
}
