/*
 * Drives a top-up price calculator with two pickers: a signature-package picker, whose total is
 * price per signature times quantity, and an amount picker, whose total is an on-demand base plus
 * an optional extra amount. Each choice is validated and the result is written into the shared
 * model's SelectedPlanInfo as display text (TotalAmount) and a number (TotalAmountAPI). The
 * constructor sets role-based minimums first. PricePerSignature must be assigned before
 * InitializeAmountSignatureOptions runs. The generated property-changed hooks chain into each
 * other, and CanContinue is forwarded to whichever known parent view model hosts this control.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Wpf.Ui.Controls;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General
{
    public partial class GPAPlanPricingCalculatorTopupSignatureV2ViewModel : GPABaseViewModel
    {
        private readonly ILog Logger = LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingCalculatorTopupSignatureV2ViewModel)));
        public const int MAX_SIGNATURE = 80000;

        #region Public Properties

        /// <summary>
        /// Run by Cancel to close the host; while it is null, Cancel does nothing.
        /// </summary>
        public Action? CloseAction
        {
            get; set;
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// Set from PricePerSignature in InitializeAmountSignatureOptions and given to every
        /// package option; it stays 0 until then.
        /// </summary>
        private long DefaultAmountPerSignature = 0;
        #endregion

        #region Observable Properties

        [ObservableProperty]
        private object? parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model? planBillingSharedDataV2Model;

        [ObservableProperty]
        private GPAPlanBillingAmountSignatureOptionV2Model? selectedAmountSignatureOption;

        /// <summary>
        /// Package list; its last entry, built with zero signatures and the customize flag, lets
        /// the user type their own quantity.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPAPlanBillingAmountSignatureOptionV2Model>? amountSignatureOpttions;

        /// <summary>
        /// Custom quantity; its change hook validates it against the role minimum and recomputes
        /// the total.
        /// </summary>
        [ObservableProperty]
        private int? quantitySignature;

        /// <summary>
        /// Comma-formatted total. Its change hook parses it back with AllowThousands into
        /// TotalAmountAPI, so any text written here must parse that way.
        /// </summary>
        [ObservableProperty]
        private string? totalAmountCalculatedBySignature;

        [ObservableProperty]
        private string? pricePerSignature;

        /// <summary>
        /// Starts true; every change is pushed to the parent by OnCanContinueChanged.
        /// </summary>
        [ObservableProperty]
        private bool? canContinue = true;
        [ObservableProperty]
        private string minSig = string.Empty;

        [ObservableProperty]
        private bool? isWarningQuantitySignature = false;

        [ObservableProperty]
        private bool? isWarningMaxSignature = false;

        [ObservableProperty]
        private bool? isWarningMinAmount = false;

        [ObservableProperty]
        private bool? isWarningMaxAmount = false;

        [ObservableProperty]
        private GPAPlanBillingAmountSignatureOptionV2Model? selectedAmountOption;

        [ObservableProperty]
        private ObservableCollection<GPAPlanBillingAmountSignatureOptionV2Model>? amountOpttions;

        [ObservableProperty]
        private decimal? minAmount;

        [ObservableProperty]
        private decimal? maxAmount;

        [ObservableProperty]
        private decimal? amountAdditional;

        [ObservableProperty]
        private string? placeholderTextAmountAdditional;
        /// <summary>
        /// Minimum text lengths differ by role and are chosen in the constructor; all three limits
        /// are kept as strings.
        /// </summary>
        public const string MIN_LEN_TXT_AMOUNT_PERSONAL = "3";
        public const string MIN_LEN_TXT_AMOUNT_ENTERPRISEL = "9";
        public const string MAX_LEN_TXT_AMOUNT = "11";


        [ObservableProperty]
        private string? maxLenTxtAmount;

        [ObservableProperty]
        private string? minLenTxtAmount;
        #endregion

        /// <summary>
        /// RelayCommand generates CancelCommand from this method for binding.
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        #region Constructor(s)
        /// <summary>
        /// The shared model must be non-null, because its AuthSharedDataModel is read straight
        /// away. A missing auth model or account makes the check below false, so the non-personal
        /// minimums apply.
        /// </summary>
        public GPAPlanPricingCalculatorTopupSignatureV2ViewModel(GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model, GPABaseViewModel parentViewModel)
        {
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            ParentViewModel = parentViewModel;
            if (PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.IsPersonalRole == true)
            {
                MinSig = Constants.GPAConstants.MIN_SIGNATURE_10;
                // The long result is widened to the decimal? property.
                MinAmount = long.Parse(Constants.GPAConstants.MIN_AMOUNT_500K);
                MinLenTxtAmount = MIN_LEN_TXT_AMOUNT_PERSONAL;
            }
            else
            {
                MinSig = Constants.GPAConstants.MIN_SIGNATURE_100;
                MinAmount = long.Parse(Constants.GPAConstants.MIN_AMOUNT_1M);
                MinLenTxtAmount = MIN_LEN_TXT_AMOUNT_ENTERPRISEL;
            }

            MaxAmount = long.Parse(Constants.GPAConstants.MAX_AMOUNT_450M);
            MaxLenTxtAmount = MAX_LEN_TXT_AMOUNT;
            // Must follow the MinAmount and MaxAmount assignments, because the placeholder text is
            // built from them.
            InitializeText();

            // Rebuilds the placeholder text whenever the UI language changes.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion


        #region Public Event(s)
        /// <summary>
        /// Builds the package list from PricePerSignature, which must be set first; "1,500" parses
        /// to 1500 under AllowThousands. A missing or unparsable price is logged and leaves the
        /// list unchanged.
        /// </summary>
        public void InitializeAmountSignatureOptions()
        {
            try
            {
                if (string.IsNullOrEmpty(PricePerSignature))
                {
                    Logger.Error("PRICE PER SIGNATURE IS NULL");
                    return;
                }
                DefaultAmountPerSignature = long.Parse(PricePerSignature, System.Globalization.NumberStyles.AllowThousands);
                // With no account available, the fallback list below matches the personal list.
                if (PlanBillingSharedDataV2Model != null && PlanBillingSharedDataV2Model.AuthSharedDataModel != null && PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount != null)
                {
                    if (PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                    {
                        AmountSignatureOpttions = [
                           new GPAPlanBillingAmountSignatureOptionV2Model(10,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(20,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(50,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(100,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(0,DefaultAmountPerSignature, true)
                        ];
                    }
                    else
                    {
                        AmountSignatureOpttions = [
                           new GPAPlanBillingAmountSignatureOptionV2Model(100,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(200,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(300,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(500,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(0,DefaultAmountPerSignature, true)
                        ];
                    }
                }
                else
                {
                    AmountSignatureOpttions = [
                           new GPAPlanBillingAmountSignatureOptionV2Model(10,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(20,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(50,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(100,DefaultAmountPerSignature),
                           new GPAPlanBillingAmountSignatureOptionV2Model(0,DefaultAmountPerSignature, true)
                        ];
                }
                // Selecting the first package runs OnSelectedAmountSignatureOptionChanged, which
                // writes that package's totals into the shared model.
                SelectedAmountSignatureOption = AmountSignatureOpttions?.FirstOrDefault();
            }
            catch (Exception exc)
            {
                Logger?.Error(exc);
            }
        }
        /// <summary>
        /// Copies the amount list and its selection from the shared model. The null checks run
        /// before either assignment, so a null anywhere is logged and nothing is copied. Assigning
        /// SelectedAmountOption runs its change hook.
        /// </summary>
        public void InitializeAmountOptionsFromAPI(bool forTopup = false)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model);
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model.AmountOpttions);
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model.SelectedAmountOption);
                AmountOpttions = PlanBillingSharedDataV2Model.AmountOpttions;
                SelectedAmountOption = PlanBillingSharedDataV2Model.SelectedAmountOption;
            }
            catch (Exception exc)
            {
                Logger?.Error(exc);
            }
        }
        #endregion Public Event(s)

        #region Override Method(s)
        public override void Dispose()
        {
            try
            {
            }
            catch (Exception exc)
            {
                Logger?.Error("DISPOSE FAILED CAUSE", exc);
            }
            finally
            {
                // Runs in finally so the base cleanup happens whatever the try block does.
                base.Dispose();
            }
        }
        #endregion

        #region Private Event(s)
        private void InitializeText()
        {
            try
            {
                // Shows the allowed range; a null minimum or maximum is printed as 0.
                PlaceholderTextAmountAdditional = $"{GPALanguagesHelper.Instance.Text["EnterAmountFrom"]} {GPAHelper.FormatCommaNumbers(MinAmount ?? 0)} {GPALanguagesHelper.Instance.Text["ToAmountLowerCase"]} {GPAHelper.FormatCommaNumbers(MaxAmount ?? 0)}";
            }
            catch (Exception exc)
            {
                Logger?.Error(exc);
            }
        }
        /// <summary>
        /// Any exception is swallowed so a language switch never fails because of this control.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// For a fixed package, the package's amount and signature count go straight into
        /// SelectedPlanInfo and continuing is allowed. The custom branch clears the totals and
        /// waits for a valid quantity.
        /// </summary>
        partial void OnSelectedAmountSignatureOptionChanged(GPAPlanBillingAmountSignatureOptionV2Model? value)
        {
            try
            {
                if (value != null)
                {
                    if (value.IsCustomize)
                    {
                        // Clearing this also runs its change hook, which empties TotalAmount and
                        // zeroes TotalAmountAPI again.
                        TotalAmountCalculatedBySignature = string.Empty;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = string.Empty;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = 0;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = "0";
                        // Choosing the custom option resets the quantity to the account minimum.
                        // OnQuantitySignatureChanged is run explicitly so CanContinue is
                        // re-evaluated even when the minimum is already the current value.
                        CanContinue = false;
                        QuantitySignature = int.Parse(MinSig);
                        OnQuantitySignatureChanged(QuantitySignature);
                    }
                    else
                    {
                        CanContinue = true;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = GPAHelper.FormatCommaNumbers(value.Amount) ?? "";
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = value.Amount;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = GPAHelper.FormatCommaNumbers(value.Signatures);
                    }
                }
                // Raised even when value is null. It only notifies bindings; OnCanContinueChanged
                // runs only when the generated setter sees a new value.
                OnPropertyChanged("CanContinue");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Validates the custom quantity and recomputes the total. On each early return the
        /// generated setters have already raised their own notifications, so the explicit
        /// notifications at the end are skipped there.
        /// </summary>
        partial void OnQuantitySignatureChanged(int? value)
        {
            try
            {
                // A null quantity gives empty text and ends in the blocking branch at the bottom.
                string userInput = value.HasValue ? value.ToString() : string.Empty;

                if (!string.IsNullOrEmpty(userInput))
                {
                    // Check if input starts with 0
                    if (userInput.StartsWith("0"))
                    {
                        TotalAmountCalculatedBySignature = string.Empty;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = "0";
                        CanContinue = false;
                        IsWarningQuantitySignature = true;
                        return;
                    }
                    if (!long.TryParse(userInput, out var signaturesNumber))
                    {
                        CanContinue = false;
                        IsWarningQuantitySignature = true;
                        return;
                    }
                    // If the price cannot be parsed, it stays 0 and every computed total is 0.
                    long.TryParse(PricePerSignature, System.Globalization.NumberStyles.AllowThousands, null, out var pricePerSignatureLong);

                    var accountInfo = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount;
                    // Compares against the literals 10 and 100, not MinSig. When there is no
                    // account, the minimum check is skipped. A negative quantity falls below both
                    // limits.
                    if (accountInfo != null && ((accountInfo.IsPersonalRole && signaturesNumber < long.Parse("10")) || (!accountInfo.IsPersonalRole && signaturesNumber < long.Parse("100"))))
                    {
                        // The total is still shown when the quantity is too low, but continuing is
                        // blocked. For example, a personal account with 5 signatures at price 1000
                        // shows 5000 with the warning.
                        TotalAmountCalculatedBySignature = GPAHelper.FormatCommaNumbers(signaturesNumber * pricePerSignatureLong);
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = GPAHelper.FormatCommaNumbers(signaturesNumber);
                        CanContinue = false;
                        IsWarningQuantitySignature = true;
                        return;
                    }
                    // For example, 25 signatures at price 1000 gives 25000, formatted; this
                    // assignment also updates the shared totals through its change hook.
                    TotalAmountCalculatedBySignature = GPAHelper.FormatCommaNumbers(signaturesNumber * pricePerSignatureLong);
                    PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = GPAHelper.FormatCommaNumbers(signaturesNumber);
                    IsWarningQuantitySignature = false;
                    CanContinue = true;
                }
                else
                {
                    TotalAmountCalculatedBySignature = string.Empty;
                    PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures = "0";
                    CanContinue = false;
                    IsWarningQuantitySignature = true;
                }
                OnPropertyChanged("TotalAmountCalculatedBySignature");
                OnPropertyChanged("CanContinue");
                OnPropertyChanged("IsWarningQuantitySignature");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Mirrors the calculated total into SelectedPlanInfo. A parse failure here is not caught
        /// in this method and reaches whoever set the property.
        /// </summary>
        partial void OnTotalAmountCalculatedBySignatureChanged(string? value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = value ?? "";
                PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = long.Parse(value!, System.Globalization.NumberStyles.AllowThousands);
            }
            else
            {
                PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = string.Empty;
                PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = 0;
            }
        }

        /// <summary>
        /// A null value is not forwarded. The topup parent receives the flag as CanConfirm rather
        /// than CanContinue.
        /// </summary>
        partial void OnCanContinueChanged(bool? value)
        {
            if (value != null)
            {
                if (ParentViewModel is GPAPlanPricingPlanDetailNewViewModel gpaParentVM)
                {
                    gpaParentVM.CanContinue = value;
                }
                else if(ParentViewModel is GPAPlanBillingTopupV2ViewModel topupParentVM)
                {
                    topupParentVM.CanConfirm = value;
                }
            }
        }

        /// <summary>
        /// Handles the amount picker. Resetting AmountAdditional first runs its hook when it held a
        /// value, so an earlier extra amount no longer counts.
        /// </summary>
        partial void OnSelectedAmountOptionChanged(GPAPlanBillingAmountSignatureOptionV2Model? value)
        {
            try
            {
                if (value != null)
                {
                    AmountAdditional = null;
                    if (value.IsCustomize)
                    {
                        // For the custom amount, the total starts at the on-demand base alone,
                        // without the currency text that OnAmountAdditionalChanged appends. It is
                        // then parsed back into TotalAmountAPI.
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand ?? 0) ?? string.Empty;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = decimal.Parse(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount ?? "0", System.Globalization.NumberStyles.AllowThousands);
                        // Continuing stays blocked until a valid extra amount is entered.
                        CanContinue = false;
                    }
                    else
                    {
                        CanContinue = true;
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmount = GPAHelper.FormatCommaNumbers(value.Amount) ?? "";
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI = value.Amount;
                        // Only a fixed option carries item data into the plan info.
                        PlanBillingSharedDataV2Model?.SelectedPlanInfo?.ItemDataAPI = value.TBItemDataAPI;
                    }
                }
                OnPropertyChanged("CanContinue");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Resets the total to the on-demand base before validating, so any rejected input leaves
        /// the base amount as the total. The checks run in a fixed order: zero or leading zero,
        /// non-integer text, above MaxAmount, then below the role minimum.
        /// </summary>
        partial void OnAmountAdditionalChanged(decimal? value)
        {
            PlanBillingSharedDataV2Model?.SelectedPlanInfo!.TotalAmount = $"{GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";
            PlanBillingSharedDataV2Model?.SelectedPlanInfo!.TotalAmountAPI = PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand;
            try
            {
                // A fractional decimal such as 1500000.5 fails the long parse below and raises the
                // minimum warning; 0.5 starts with "0" and is rejected first.
                string userInput = value.HasValue ? value.ToString() : string.Empty;

                if (!string.IsNullOrEmpty(userInput))
                {
                    // Check if input starts with 0
                    if (userInput.StartsWith("0"))
                    {
                        CanContinue = false;
                        IsWarningMinAmount = true;
                        return;
                    }
                    if (!long.TryParse(userInput, out var amountNumber))
                    {
                        CanContinue = false;
                        IsWarningMinAmount = true;
                        return;
                    }
                    // When MaxAmount is null, the comparison is false and the maximum check is
                    // skipped.
                    if ((decimal)amountNumber > MaxAmount)
                    {
                        CanContinue = false;
                        IsWarningMaxAmount = true;
                        return;
                    }
                    var accountInfo = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount;
                    // A negative amount passes the maximum check and fails here. When there is no
                    // account, the minimum check is skipped.
                    if (accountInfo != null && ((accountInfo.IsPersonalRole && amountNumber < long.Parse(Constants.GPAConstants.MIN_AMOUNT_500K)) || (!accountInfo.IsPersonalRole && amountNumber < long.Parse(Constants.GPAConstants.MIN_AMOUNT_1M))))
                    {
                        CanContinue = false;
                        IsWarningMinAmount = true;
                        return;
                    }

                    IsWarningMinAmount = false;
                    IsWarningMaxAmount = false;
                    CanContinue = true;
                    // For example, an on-demand base of 2000000 plus an input of 3000000 shows
                    // 5000000, formatted and followed by the currency text, and stores 5000000 in
                    // TotalAmountAPI.
                    PlanBillingSharedDataV2Model?.SelectedPlanInfo!.TotalAmount = $"{GPAHelper.FormatCommaNumbers((PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand ?? 0) + decimal.Parse(userInput))} {GPALanguagesHelper.Instance.Text["VND"]}";
                    PlanBillingSharedDataV2Model?.SelectedPlanInfo!.TotalAmountAPI = PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand + value;
                   
                }
                else
                {
                    // Clearing the field blocks continuing and shows the minimum warning while
                    // hiding the maximum one.
                    CanContinue = false;
                    IsWarningMinAmount = true;
                    IsWarningMaxAmount = false;
                }
                OnPropertyChanged("CanContinue");
                OnPropertyChanged("IsWarningMinAmount");
                OnPropertyChanged("IsWarningMaxAmount");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }
    }
}
