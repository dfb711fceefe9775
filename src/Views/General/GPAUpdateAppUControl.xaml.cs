/*
 * Blocks mouse presses on the update button while the view model's IsShowProcesring is true. The
 * press is marked handled in the preview stage, before the button can process it.
 */
using ValleVia.ViewModels.General;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPAUpdateAppUControl.xaml
/// </summary>
public partial class GPAUpdateAppUControl : UserControl
{
    public GPAUpdateAppUControl()
    {
        InitializeComponent();
    }

    private void BtnUpdate_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is GPAUpdateAppViewModel vm)
        {
            if (vm.IsShowProcesring)
            {
                e.Handled = true;
            }
        }
    }
}
