/*
 * Blocks mouse presses on the sync and confirm buttons when the bound view model does not allow
 * the action. It does this by marking the tunnelling PreviewMouseDown as handled, so the press
 * never reaches the button. If the DataContext is any other type, every press goes through.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Views.Dialogs.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAEditEnterpriseOrInvoiceSettingUControl.xaml
    /// </summary>
    public partial class GPAEditEnterpriseOrInvoiceSettingUControl : UserControl
    {
        public GPAEditEnterpriseOrInvoiceSettingUControl()
        {
            InitializeComponent();
        }

        private void BtnSyncTaxInfo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAEditEnterpriseOrInvoiceViewModel viewModel)
            {
                // Sync needs a tax code and no lookup already running, so a second fetch cannot
                // start while one is in progress.
                if (!viewModel.HasTaxCode || viewModel.IsGettingInformation)
                    e.Handled = true;
            }
        }

        private void BtnConfirm_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GPAEditEnterpriseOrInvoiceViewModel viewModel)
            {
                // Confirm also needs the fetched information to be ready; for example, with a tax
                // code present but no lookup done yet, the press is blocked.
                if (!viewModel.HasTaxCode || !viewModel.IsInformationReady || viewModel.IsGettingInformation)
                    e.Handled = true;
            }
        }
    }
}
