/*
 * View model for a plan-billing top-up dialog. The constructor attaches the shared billing data
 * and marks the action as TOPUP. If the shared data has no auth model and the parent is the
 * pricing overview, it takes the parent's auth model. It then builds the signature calculator
 * child and loads its amount options. Confirm checks the shared data chain and copies the child's
 * total into the selected plan's price fields. It then broadcasts a PLAN_PRICING_TOPUP message
 * carrying the child, and the dialog closes whether or not that succeeds. Cancel re-shows the
 * parent's swap-role button before closing.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.Views;
using log4net;

namespace ValleVia.ViewModels.Dialogs.PlanBillingV2;

public partial class GPAPlanBillingTopupV2ViewModel : GPABaseDialogViewModel
{
    #region Constructors

    private readonly GPANavigationService _navigationService;

    public GPAPlanBillingTopupV2ViewModel(GPANavigationService navigationService,
        GPADialogPlanBillingSharedDataModel dialogPlanBillingSharedDataModel,
        GPABaseViewModel parentViewModel)
    {
        Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingTopupV2ViewModel)));

        _navigationService = navigationService;
        DialogPlanBillingSharedDataModel = dialogPlanBillingSharedDataModel;
        // ParentViewModel must be set before the auth block below, which reads it to copy the
        // overview's auth model into the shared data.
        ParentViewModel = parentViewModel;

        // AUTH
        if (DialogPlanBillingSharedDataModel?.PlanBillingSharedDataV2Model?.AuthSharedDataModel == null &&
            ParentViewModel is GPAPlanPricingOverviewV2ViewModel parentViewModelPlanV2 &&
            DialogPlanBillingSharedDataModel?.PlanBillingSharedDataV2Model != null)
            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.AuthSharedDataModel =
                parentViewModelPlanV2.AuthSharedDataModel;

        // Tags the shared model so code reading PlanActionShowType treats the current flow as a
        // top-up.
        if (DialogPlanBillingSharedDataModel?.PlanBillingSharedDataV2Model != null)
            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.PlanActionShowType =
                GPAPlanBillingV2Enum.PlanActionShowType.TOPUP;
        
        // The child gets the same shared model reference the dialog holds, and PricePerSignature
        // is set by the initializer after the child's constructor has run.
        TopupSignatureV2ViewModel = new GPAPlanPricingCalculatorTopupSignatureV2ViewModel(
            DialogPlanBillingSharedDataModel?.PlanBillingSharedDataV2Model, ParentViewModel)
        {
            PricePerSignature = DialogPlanBillingSharedDataModel?.PricePerSignature
        };
        
        // Signature options are initialized before the options loaded from the API.
        TopupSignatureV2ViewModel.InitializeAmountSignatureOptions();
        TopupSignatureV2ViewModel.InitializeAmountOptionsFromAPI(true);

        // The singleton keeps a delegate to this instance until Dispose removes it, so Dispose
        // must run for the view model to be released.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
    }

    #endregion

    #region Action

    /// <summary>
    /// Set by the dialog host; invoked with null-conditional calls, so closing is a no-op if the
    /// host never set it.
    /// </summary>
    public Action CloseAction { get; set; }

    #endregion

    #region Properties

    private readonly ILog Logger;

    [ObservableProperty] private GPADialogPlanBillingSharedDataModel _dialogPlanBillingSharedDataModel;
    [ObservableProperty] private GPABaseViewModel _parentViewModel;

    [ObservableProperty] private bool? _canConfirm = true;

    #endregion

    #region Observable properties

    [ObservableProperty] private GPAPlanPricingCalculatorTopupSignatureV2ViewModel _topupSignatureV2ViewModel;

    #endregion

    #region Commands

    [RelayCommand]
    public void ViewPricing()
    {
        try
        {
            // Any failure while opening the pricing URL is logged and swallowed, so the command
            // never throws to the UI.
            if (DialogPlanBillingSharedDataModel != null)
                GPAOAuth2ReceiverV2.Instance._webBrowserHelper.OpenUrl(DialogPlanBillingSharedDataModel.UrlViewPricing);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    [RelayCommand]
    public void Confirm()
    {
        try
        {
            // Any null here throws ArgumentNullException, which the catch below logs and reports
            // with a tray hint; no message is sent, and the finally block still closes the dialog.
            ArgumentNullException.ThrowIfNull(_navigationService, nameof(_navigationService));
            ArgumentNullException.ThrowIfNull(TopupSignatureV2ViewModel, nameof(TopupSignatureV2ViewModel));
            ArgumentNullException.ThrowIfNull(DialogPlanBillingSharedDataModel,
                nameof(DialogPlanBillingSharedDataModel));
            ArgumentNullException.ThrowIfNull(DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model);
            ArgumentNullException.ThrowIfNull(DialogPlanBillingSharedDataModel.AuthSharedDataModel);
            ArgumentNullException.ThrowIfNull(DialogPlanBillingSharedDataModel.AuthSharedDataModel.CurrentAccount);
            ArgumentNullException.ThrowIfNull(
                DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo);
            ArgumentNullException.ThrowIfNull(
                DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI);

            // If the child's shared model is null, these fall back to an empty string and zero.
            var priceString = TopupSignatureV2ViewModel.PlanBillingSharedDataV2Model?.SelectedPlanInfo
                .TotalAmount ?? string.Empty;
            var priceDecimal = TopupSignatureV2ViewModel.PlanBillingSharedDataV2Model?.SelectedPlanInfo
                .TotalAmountAPI ?? decimal.Zero;
            
            // A zero total aborts the top-up. For example, TotalAmountAPI of null gives 0, so this
            // throws, the tray shows the system error for 5000 ms, and the dialog closes.
            if (priceDecimal == decimal.Zero)
                throw new Exception($"INVALID TOTAL AMOUNT API {priceDecimal}");

            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalAmountAPI =
                priceDecimal;

            // The display string is rebuilt from the decimal just stored, so the text and numeric
            // totals stay in step.
            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalAmount =
                GPAHelper.FormatCommaNumbers(
                    DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalAmountAPI ??
                    decimal.Zero);

            // Price, UnitPrice, AmountAfterDiscount and Amount all receive the same total, so the
            // item reads as one unit with no discount.
            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI.Price =
                priceDecimal;

            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI.UnitPrice =
                priceDecimal;

            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI
                    .AmountAfterDiscount = priceDecimal;

            DialogPlanBillingSharedDataModel.PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI.Amount =
                priceDecimal;
            
            // Points the child's selected plan at the dialog's updated plan info, with an empty
            // model as fallback, so the message below carries the new prices.
            if (TopupSignatureV2ViewModel.PlanBillingSharedDataV2Model != null)
                TopupSignatureV2ViewModel.PlanBillingSharedDataV2Model.SelectedPlanInfo = 
                    DialogPlanBillingSharedDataModel?.PlanBillingSharedDataV2Model.SelectedPlanInfo ??
                    new GPAPlanInfoV2Model();

            // The child view model is the payload; recipients registered for PLAN_PRICING_TOPUP
            // act on it.
            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(
                GPAMVVMEnum.MessageType.PLAN_PRICING_TOPUP,
                this.TopupSignatureV2ViewModel));
            
        }
        catch (Exception e)
        {
            Logger.Error(e);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"],
                Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
        }
        finally
        {
            // Runs after success and after every caught failure, so Confirm always closes the
            // dialog.
            CloseAction?.Invoke();
        }
    }

    [RelayCommand]
    public void Cancel()
    {
        // The overview's swap-role button is shown again only when the parent is that overview
        // type.
        if (ParentViewModel is GPAPlanPricingOverviewV2ViewModel viewModelPlanPricingOverviewV2)
            viewModelPlanPricingOverviewV2.AppModelBase.IsSwapRoleButtonVisible = true;
        
        CloseAction?.Invoke();
    }

    #endregion

    #region Override methods

    public override void Dispose()
    {
        try
        {
            // A failure to unsubscribe is logged, and base.Dispose still runs in the finally
            // block.
            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
        }
        catch (Exception ex)
        {
            Logger.Error("DISPOSE FAILED CAUSE", ex);
        }
        finally
        {
            base.Dispose();
        }
    }

    #endregion

    #region Main methods

    /// <summary>
    /// Handler for the LanguageChanged subscription made in the constructor and removed in Dispose.
    /// </summary>
    private void OnLanguageChanged(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception)
        {
        }
    }

    #endregion
}
