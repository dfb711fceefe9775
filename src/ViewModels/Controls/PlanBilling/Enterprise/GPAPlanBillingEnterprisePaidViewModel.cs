/*
 * Builds the confirmation screen that shows the total amount and a description of the chosen
 * enterprise plan. The constructor takes the shared billing and auth data from the root view model
 * and the pay-as-you-sign flag from the parent payment view model. It then fills the amount and
 * text, sets up the window chrome and closes the shared loading overlay. A language change
 * rebuilds the text, GoToDashboard hands off to the root's command, and Cancel runs CloseAction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using log4net;
using System.Diagnostics.CodeAnalysis;

namespace ValleVia.ViewModels.Controls.PlanBilling.Enterprise;

public partial class GPAPlanBillingEnterprisePaidViewModel : GPABaseViewModel
{
    private readonly GPANavigationService _navigationService;

    [ObservableProperty]
    GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

    [ObservableProperty]
    GPAAuthSharedDataModel _authSharedDataModel;

    [ObservableProperty]
    GPABaseViewModel _rootViewModel;

    [ObservableProperty]
    GPAPlanBillingEnterprisePaymentViewModel _parentViewModel;

    [ObservableProperty]
    bool _isPayAsYouSignPlan = false;

    [ObservableProperty]
    string _totalAmount;

    [ObservableProperty]
    string _textDescribe;

    readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePaidViewModel)));

    public Action CloseAction { get; set; }

    /// <summary>
    /// Leaves the navigation service, parents and shared data unset, never builds the text and
    /// never subscribes to language changes, so GoToDashboard does nothing.
    /// </summary>
    public GPAPlanBillingEnterprisePaidViewModel() { }

    public GPAPlanBillingEnterprisePaidViewModel(GPANavigationService navigationService, GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
    {
        Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePaidViewModel)));

        IsPayAsYouSignPlan = false;

        _navigationService = navigationService;
        RootViewModel = rootViewModel;
        // The as-cast yields null for any other parent type, which skips all amount and signature
        // setup below.
        ParentViewModel = parentViewModel as GPAPlanBillingEnterprisePaymentViewModel;

        // Shared models are only taken from a main plan-billing root; otherwise they stay null and
        // every amount below resolves to null.
        if (RootViewModel is GPAMainPlanBillingViewModel viewModel)
        {
            PlanBillingSharedDataModel = viewModel.PlanBillingSharedDataModel;
            AuthSharedDataModel = viewModel.AuthSharedDataModel;
        }

        if (ParentViewModel != null)
        {
            IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;

            if (IsPayAsYouSignPlan)
            {
                TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;

                var paidPlanInfo = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.PlanInfo;
                if (paidPlanInfo != null)
                {
                    // Commas are stripped before parsing, so a converted count of "1,500" becomes
                    // 1500. This runs outside any try, so a null or non-numeric count makes the
                    // constructor throw.
                    paidPlanInfo.SignaturesCalculated = long.Parse(ParentViewModel?.ParentViewModel?.SelectedPlanInfo?.ConvertedSignatures.Replace(",", string.Empty)!);
                }
            }
            else
            {
                TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
            }
        }

        // Sets the flag and amount again and builds TextDescribe, the same path a language change
        // takes.
        InitText();

        AppModelBase.IsBackButtonVisible = false;
        AppModelBase.TitleTextMargin = new System.Windows.Thickness(10, 0, 0, 0);
        AppModelBase.WindowTitle = GPALanguageService.Instance.GetValue("PlanBillingTitle");

        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

        // The loading overlay stays up until this screen is built and is closed here if one
        // exists.
        GPALoadingViewModel.SharedLoading?.SafeClose();
    }

    [RelayCommand]
    public void GoToDashboard()
    {
        try
        {
            // Both a main plan-billing root and a navigation service are needed; otherwise the
            // call does nothing, and any error from the command is logged.
            if (RootViewModel is GPAMainPlanBillingViewModel mainPlanBillingViewModel && _navigationService != null)
            {
                mainPlanBillingViewModel.GoToDashboardCommand.Execute(null);
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// The close callback runs before the loading overlay is closed.
    /// </summary>
    public async Task Cancel()
    {
        CloseAction?.Invoke();

        await GPAHelper.CloseLoadingAsync();
    }

    public override void Dispose()
    {
        try
        {

        }
        catch (Exception e)
        {
            Logger.Error("DISPOSE FAILED", e);
        }
        finally
        {
            // Runs in finally, so base cleanup happens whatever the try block does.
            base.Dispose();
        }
    }

    void InitText()
    {
        try
        {
            if (ParentViewModel != null)
            {
                IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;

                if (IsPayAsYouSignPlan)
                {
                    TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;

                    // Reads the signature count from PlanInfo without a null check, so a missing
                    // PlanInfo throws here; the catch logs it and leaves TextDescribe unchanged.
                    TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsBusinessesPlan")} - {PlanBillingSharedDataModel?.PlanInfo.SignaturesCalculated} {GPALanguageService.Instance.GetValue("Signatures")} " +
                                    $"({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate})";
                }
                else
                {
                    TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;

                    // Fixed plans show the package description and a start–expiration date range,
                    // instead of a signature count and a single start date.
                    TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsBusinessesPlan")} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} " +
                                    $"({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.ExpirationDate})";
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    void OnLanguageChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebuilding the text picks up the newly localized plan and signature labels.
            InitText();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
}
