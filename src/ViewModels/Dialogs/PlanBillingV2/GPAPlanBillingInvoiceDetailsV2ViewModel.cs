/*
 * Backs an invoice details dialog by showing the selected billing's amount with a localized
 * currency label, rebuilding that text when the app language changes, and closing through an
 * externally assigned action.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Dialogs.PlanBillingV2;

public partial class GPAPlanBillingInvoiceDetailsV2ViewModel : GPABaseDialogViewModel
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingInvoiceDetailsV2ViewModel)));
    private readonly GPANavigationService _navigationService;
    [ObservableProperty]
    private GPADialogPlanBillingSharedDataModel _billingSharedDataModel;
    [ObservableProperty]
    private string _amountPaid;
    public Action CloseAction { get; set; }
    public GPAPlanBillingInvoiceDetailsV2ViewModel(GPANavigationService navigationService,
        GPADialogPlanBillingSharedDataModel billingSharedDataModel)
    {
        _navigationService = navigationService;
        BillingSharedDataModel = billingSharedDataModel;
        // If the shared model or its selected billing is null, the amount concatenates as an empty
        // string, leaving a space and the currency text.
        AmountPaid = BillingSharedDataModel?.SelectedBilling?.Amount + " " + GPALanguagesHelper.Instance.Text["VND"];
        // The handler repeats this exact formatting so AmountPaid follows the current language.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
    }
    [RelayCommand]
    public async Task Cancel()
    {
        // If CloseAction was never assigned, only the loading indicator is closed.
        CloseAction?.Invoke();
        await GPAHelper.CloseLoadingAsync();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        try
        {
            AmountPaid = BillingSharedDataModel?.SelectedBilling?.Amount + " " + GPALanguagesHelper.Instance.Text["VND"];

        }
        catch (Exception ex)
        {
            // A failed lookup is logged and swallowed, so AmountPaid keeps its previous text.
            Logger.Error(ex);
        }
    }

}
