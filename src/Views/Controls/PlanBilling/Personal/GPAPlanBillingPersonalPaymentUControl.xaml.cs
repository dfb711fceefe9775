/*
 * Builds the personal payment view from its markup via InitializeComponent; the code-behind keeps
 * no fields and does not read or set its DataContext.
 */
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Personal;

/// <summary>
/// Interaction logic for GPAPlanBillingPersonalPaymentUControl.xaml
/// </summary>
public partial class GPAPlanBillingPersonalPaymentUControl : UserControl
{
    #region Constructor

    public GPAPlanBillingPersonalPaymentUControl()
    {
        InitializeComponent();
    }

    #endregion

    #region Events

    private void Card_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }



    #endregion
}
