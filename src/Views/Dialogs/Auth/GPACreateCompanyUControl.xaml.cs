/*
 * Code-behind that blocks presses on two buttons while the bound GPACreateCompanyViewModel
 * disallows their actions. Marking the tunneling PreviewMouseDown as handled keeps the press from
 * reaching the button, so its click never happens. With any other DataContext, presses pass
 * through untouched.
 */
using ValleVia.ViewModels.Dialogs.Auth;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.Auth;

/// <summary>
/// Interaction logic for GPACreateCompanyUControl.xaml
/// </summary>
public partial class GPACreateCompanyUControl : UserControl
{
    public GPACreateCompanyUControl()
    {
        InitializeComponent();
    }

    private void BtnGetTaxInfo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is GPACreateCompanyViewModel vm)
        {
            // The tax lookup needs a tax code and no lookup already running.
            if (!vm.HasTaxCode || vm.IsGettingInformation)
            {
                e.Handled = true;
            }
        }
    }

    private void BtnConfirm_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is GPACreateCompanyViewModel vm)
        {
            if (!vm.HasTaxCode || !vm.CanExecute)
            {
                e.Handled = true;
            }
        }
    }
}
