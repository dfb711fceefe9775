/*
 * Backs an enterprise billing form for buying or changing a plan. It pre-fills company, invoice,
 * contact and buyer fields from the current account in the shared plan billing data. It can look
 * the company up by tax code and copy the returned details into those fields. Each field's change
 * hook marks the field as touched for GetErrors and recomputes IsAllowSubmit, with CheckCanSubmit
 * as the final rule. Submit writes the fields back to the account, picks the billing item for the
 * enterprise industry, classifies the purchase against the current plan's price, creates a bill
 * and moves on to the payment view model, pushing itself onto BackStack. The constructor stores
 * the shared data, picks the plan detail section and then loads the field values, in that order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API;
using ValleVia.API.Object.Normal.TaxInfo;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Collections;
using System.Text.RegularExpressions;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise
{
    public partial class GPAPlanPricingEnterpriseSelectedV2ViewModel : GPABaseViewModel
    {
        #region ATTR
        /// <summary>
        /// The logger is named after this type with its namespace stripped.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingEnterpriseSelectedV2ViewModel)));
        private readonly GPANavigationService? _navigationService;

        /// <summary>
        /// Resolved from the "PaymentPlan" keyed registration. It is null when App.ServiceProvider
        /// is null, and Submit then fails its null check and only shows the failure hint.
        /// </summary>
        public GPAISelectionCacheService CacheService = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("PaymentPlan");

        [ObservableProperty]
        private GPABaseViewModel? _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model? _planBillingSharedDataV2Model;

        /// <summary>
        /// Chosen once by LoadSectionPlanDetail from PlanActionShowType. CheckCanSubmit
        /// pattern-matches its concrete type to add section-specific conditions, so it stays null
        /// for action types the chain does not list.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel? _currentPlanDetailSection;

        /// <summary>
        /// Nullable so that the policy checkbox can report null. OnCheckedPolicyChanged ignores
        /// null, and every other reader treats it as false through "?? false" or "== true".
        /// </summary>
        [ObservableProperty]
        private bool? _checkedPolicy = false;

        /// <summary>
        /// Set to false while GetInformation waits for the tax lookup and restored in its finally
        /// block, so the required inputs stay disabled only during the call.
        /// </summary>
        [ObservableProperty]
        private bool? _requiredFieldEnabled = true;

        #region ERR
        /// <summary>
        /// Raised only by GetInformation when the tax code fails HasTaxCode. OnTaxCodeChanged
        /// clears it on the next edit.
        /// </summary>
        [ObservableProperty]
        private bool _isShowErrorTaxCode = false;

        [ObservableProperty]
        private string? _errorMessageTaxCode;

        /// <summary>
        /// Both email error pairs are cleared by their field's change hook, so any shown error
        /// disappears as soon as the user edits that field.
        /// </summary>
        [ObservableProperty]
        private bool _isShowErrorInvoiceEmail = false;

        [ObservableProperty]
        private string? _errorMessageInvoiceEmail;

        [ObservableProperty]
        private bool _isShowErrorContactEmail = false;

        [ObservableProperty]
        private string? _errorMessageContactEmail;
        #endregion

        #region IMPORTANT
        [ObservableProperty]
        private string? _companyName;

        /// <summary>
        /// Runs only when the value actually differs. It re-raises the computed properties that
        /// depend on CompanyName. An empty name forces IsAllowSubmit false without running
        /// CheckCanSubmit. A non-empty name first seeds IsAllowSubmit from the policy checkbox and
        /// then lets CheckCanSubmit overwrite it with the full rule.
        /// </summary>
        partial void OnCompanyNameChanged(string? value)
        {
            _companyNameTouched = true;
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(CanExecute));
            OnPropertyChanged(nameof(HasCompanyName));

            if (string.IsNullOrEmpty(value))
            {
                IsAllowSubmit = false;
                OnPropertyChanged(nameof(IsAllowSubmit));
            }
            else
            {
                IsAllowSubmit = CheckedPolicy ?? false;
                OnPropertyChanged(nameof(IsAllowSubmit));
                CheckCanSubmit();
            }
        }

        /// <summary>
        /// Cleared by GetInformation when the lookup returns an official name, so that name cannot
        /// be edited. It is re-enabled whenever the tax code changes or the lookup leaves the name
        /// empty.
        /// </summary>
        [ObservableProperty]
        private bool _isEnableCompanyName = true;

        [ObservableProperty]
        private string? _legalRepresentativeName;

        /// <summary>
        /// The legal representative is not part of CheckCanSubmit or CanExecute, so this hook only
        /// refreshes bindings and never touches IsAllowSubmit.
        /// </summary>
        partial void OnLegalRepresentativeNameChanged(string? value)
        {
            _legalRepresentativeNameTouched = true;
            OnPropertyChanged(nameof(LegalRepresentativeName));
            OnPropertyChanged(nameof(HasLegalRepresentativeName));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        /// <summary>
        /// Each flag is set by its field's change hook, which also fires when InitializeText loads
        /// a non-null account value that differs from the field's current one. Fields pre-filled
        /// from the account therefore count as touched, and GetErrors reports their errors
        /// immediately.
        /// </summary>
        private bool _companyNameTouched;
        private bool _legalRepresentativeNameTouched;
        private bool _taxCodeTouched;
        private bool _invoiceAddressTouched;
        private bool _invoiceEmailTouched;
        private bool _contactAddressTouched;
        private bool _contactEmailTouched;

        public bool HasCompanyName => !string.IsNullOrWhiteSpace(CompanyName);
        public bool HasLegalRepresentativeName => !string.IsNullOrWhiteSpace(LegalRepresentativeName);

        /// <summary>
        /// Accepts exactly ten digits, or ten digits followed by a hyphen and three digits. For
        /// example, "0123456789" and "0123456789-001" match, while "012345678" and "0123456789-01"
        /// do not.
        /// </summary>
        private static readonly Regex TaxCodeStrictRegex = new Regex(@"^(?:\d{10}|\d{10}-\d{3})$");

        /// <summary>
        /// Blank or malformed codes both count as missing. This gates GetInformation,
        /// IsInformationReady and CheckCanSubmit.
        /// </summary>
        public bool HasTaxCode => !string.IsNullOrWhiteSpace(TaxCode) && TaxCodeStrictRegex.IsMatch(TaxCode);

        [ObservableProperty]
        private string? _taxCode;
        /// <summary>
        /// Any tax code edit clears the tax error and the company name, because a name from an
        /// earlier lookup no longer applies. Clearing CompanyName runs its own hook and sets
        /// IsAllowSubmit to false. Until a lookup has succeeded (_lastConfirmedTaxCode empty) the
        /// hook stops there; after that, each edit also reruns CheckCanSubmit.
        /// </summary>
        partial void OnTaxCodeChanged(string? oldValue, string? newValue)
        {
            _taxCodeTouched = true;

            IsShowErrorTaxCode = false;
            ErrorMessageTaxCode = string.Empty;

            // Reset company name if taxCode changed
            CompanyName = string.Empty;
            IsEnableCompanyName = true;

            OnPropertyChanged(nameof(IsEnableCompanyName));
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(HasCompanyName));

            OnPropertyChanged(nameof(HasTaxCode));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(CanExecute));
            // _lastConfirmedTaxCode is set only at the end of a successful GetInformation, so the
            // first typing of a code skips the submit recheck.
            if (string.IsNullOrEmpty(_lastConfirmedTaxCode)) return;

            OnPropertyChanged(nameof(IsAllowSubmit));
            CheckCanSubmit();
        }
        [ObservableProperty]
        private string? _invoiceAddress;
        /// <summary>
        /// The invoice address is not checked by CheckCanSubmit. An empty value still forces
        /// IsAllowSubmit false until another field's hook or the policy checkbox recomputes it.
        /// </summary>
        partial void OnInvoiceAddressChanged(string? value)
        {
            _invoiceAddressTouched = true;
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(HasInvoiceAddress));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(CanExecute));
            if (string.IsNullOrEmpty(value))
            {
                IsAllowSubmit = false;
                OnPropertyChanged(nameof(IsAllowSubmit));
            }
            else
            {
                IsAllowSubmit = CheckedPolicy ?? false;
                OnPropertyChanged(nameof(IsAllowSubmit));
                CheckCanSubmit();
            }
        }

        [ObservableProperty]
        private string? _invoiceEmail;
        /// <summary>
        /// Same pattern as the company name: an empty email blocks submit directly, and a non-empty
        /// one defers to CheckCanSubmit, where IsValidInvoiceEmail decides.
        /// </summary>
        partial void OnInvoiceEmailChanged(string? value)
        {
            _invoiceEmailTouched = true;
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(IsValidInvoiceEmail));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(HasInvoiceEmail));

            IsShowErrorInvoiceEmail = false;
            ErrorMessageInvoiceEmail = string.Empty;

            OnPropertyChanged(nameof(CanExecute));

            if (string.IsNullOrEmpty(value))
            {
                IsAllowSubmit = false;
                OnPropertyChanged(nameof(IsAllowSubmit));
            }
            else
            {
                IsAllowSubmit = CheckedPolicy ?? false;
                OnPropertyChanged(nameof(IsAllowSubmit));
                CheckCanSubmit();
            }
        }

        [ObservableProperty]
        private string? _contactAddress;
        /// <summary>
        /// Contact details are optional, so there is no empty-value shortcut here and
        /// CheckCanSubmit always decides.
        /// </summary>
        partial void OnContactAddressChanged(string? value)
        {
            _contactAddressTouched = true;
            OnPropertyChanged(nameof(ContactAddress));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(CanExecute));
            OnPropertyChanged(nameof(HasContactAddress));
            CheckCanSubmit();

        }
        [ObservableProperty]
        private string? _contactEmail;
        /// <summary>
        /// An empty contact email is valid by IsValidContactEmail. Only a non-empty, malformed one
        /// blocks submit in CheckCanSubmit.
        /// </summary>
        partial void OnContactEmailChanged(string? value)
        {
            _contactEmailTouched = true;
            OnPropertyChanged(nameof(ContactEmail));
            OnPropertyChanged(nameof(IsValidContactEmail));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(HasContactEmail));

            IsShowErrorContactEmail = false;
            ErrorMessageContactEmail = string.Empty;

            OnPropertyChanged(nameof(CanExecute));
            CheckCanSubmit();

        }
        #endregion

        #region BUYER INFORMATION
        [ObservableProperty]
        private string? _buyerFullName;
        /// <summary>
        /// Buyer name and ID are required by both IsInformationReady and CheckCanSubmit. They
        /// follow the same empty-forces-false, otherwise-recheck pattern as the company name.
        /// </summary>
        partial void OnBuyerFullNameChanged(string? value)
        {
            _buyerFullNameTouched = true;
            OnPropertyChanged(nameof(BuyerFullName));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(HasBuyerFullName));
            OnPropertyChanged(nameof(CanExecute));
            if (string.IsNullOrEmpty(value))
            {
                IsAllowSubmit = false;
                OnPropertyChanged(nameof(IsAllowSubmit));
            }
            else
            {
                IsAllowSubmit = CheckedPolicy ?? false;
                OnPropertyChanged(nameof(IsAllowSubmit));
                CheckCanSubmit();
            }
        }

        [ObservableProperty]
        private string? _buyerIdNumber;
        partial void OnBuyerIdNumberChanged(string? value)
        {
            _buyerIdNumberTouched = true;
            OnPropertyChanged(nameof(BuyerIdNumber));
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(HasBuyerIdNumber));
            OnPropertyChanged(nameof(CanExecute));
            if (string.IsNullOrEmpty(value))
            {
                IsAllowSubmit = false;
                OnPropertyChanged(nameof(IsAllowSubmit));
            }
            else
            {
                IsAllowSubmit = CheckedPolicy ?? false;
                OnPropertyChanged(nameof(IsAllowSubmit));
                CheckCanSubmit();
            }
        }

        private bool _buyerFullNameTouched;
        private bool _buyerIdNumberTouched;

        public bool HasBuyerFullName => !string.IsNullOrWhiteSpace(BuyerFullName);
        public bool HasBuyerIdNumber => !string.IsNullOrWhiteSpace(BuyerIdNumber);
        #endregion

        #region STATE
        /// <summary>
        /// True only while GetInformation waits on the tax lookup. IsInformationReady is false
        /// during that time, and OnCheckedPolicyChanged ignores checkbox changes.
        /// </summary>
        [ObservableProperty]
        private bool _isGettingInformation = false;

        /// <summary>
        /// Written by many hooks. The value that counts is the one left by the last CheckCanSubmit,
        /// which overwrites it whenever AuthSharedDataModel is present.
        /// </summary>
        [ObservableProperty]
        private bool isAllowSubmit = false;

        [ObservableProperty]
        private bool _isInformationFetched = false;

        /// <summary>
        /// Holds the tax code of the last successful lookup. OnTaxCodeChanged only checks whether
        /// it is empty, not whether it equals the new code.
        /// </summary>
        private string? _lastConfirmedTaxCode;
        #endregion
        #endregion

        #region FUNC
        [ObservableProperty]
        private string _prefixBill;

        /// <summary>
        /// Created by Submit after a bill is created, and kept so the payment view model's parent
        /// link points back here.
        /// </summary>
        [ObservableProperty]
        private GPAPlanPricingPaymentV2ViewModel? _planPricingPaymentVM;

        /// <summary>
        /// Not part of any validity rule. It is filled from the account or the lookup and written
        /// to the account on Submit.
        /// </summary>
        [ObservableProperty]
        private string? _phoneNumber;
        #endregion

        #region TP
        /// <summary>
        /// While a lookup runs, changes are ignored, and the finally block of GetInformation
        /// recomputes IsAllowSubmit afterwards. Otherwise the checkbox value seeds IsAllowSubmit
        /// before CheckCanSubmit applies the full rule.
        /// </summary>
        partial void OnCheckedPolicyChanged(bool? value)
        {
            if (IsGettingInformation)
            {
                return;
            }

            if (value is null)
            {
                return;
            }

            IsAllowSubmit = value.Value;

            CheckCanSubmit();

            OnPropertyChanged(nameof(IsAllowSubmit));
        }
        #endregion

        #region CONSTR
        /// <summary>
        /// Assigning false to CheckedPolicy does not fire its hook, because the field already
        /// starts as false. CheckCanSubmit runs before LoadSectionPlanDetail, so this first check
        /// uses the general rule. The field hooks triggered by InitializeText then recheck it with
        /// the section in place.
        /// </summary>
        public GPAPlanPricingEnterpriseSelectedV2ViewModel(GPANavigationService? navigationService, GPABaseViewModel? parentViewModel, GPAPlanBillingSharedDataV2Model? planBillingSharedDataV2Model)
        {
            AppModelBase.IsSwapRoleButtonVisible = false;
            CheckedPolicy = false;

            _navigationService = navigationService;

            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            CheckCanSubmit();
            LoadSectionPlanDetail();

            InitializeText();

            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region PROP
        [ObservableProperty]
        private string? _promoCode;

        [ObservableProperty]
        private string? _referralCode;

        /// <summary>
        /// When true, GetErrors reports errors for every field, even ones the user has not touched.
        /// </summary>
        public bool ForceValidateAll { get; set; } = false;

        /// <summary>
        /// Starts as TC_BH and is replaced by GetInformation from the company's primary industry
        /// code. That value is also copied into the shared data, where Submit's item matching reads
        /// it.
        /// </summary>
        [ObservableProperty]
        private GPAAuthEnum.EnterpriseIndustry _enterpriseIndustry = GPAAuthEnum.EnterpriseIndustry.TC_BH;

        /// <summary>
        /// Set by whoever shows this view and invoked by Cancel.
        /// </summary>
        public Action? CloseAction { get; set; }

        public bool HasInvoiceAddress => !string.IsNullOrWhiteSpace(InvoiceAddress);
        public bool HasInvoiceEmail => !string.IsNullOrWhiteSpace(InvoiceEmail);
        /// <summary>
        /// The invoice email is required and must pass GPAHelper.ValidateEmail, so an empty value
        /// is invalid.
        /// </summary>
        public bool IsValidInvoiceEmail => HasInvoiceEmail && GPAHelper.ValidateEmail(InvoiceEmail);
        public bool HasContactAddress => !string.IsNullOrWhiteSpace(ContactAddress);
        public bool HasContactEmail => !string.IsNullOrWhiteSpace(ContactEmail);
        /// <summary>
        /// The contact email is optional: an empty value is valid, and only a filled-in one is
        /// checked.
        /// </summary>
        public bool IsValidContactEmail => !HasContactEmail || GPAHelper.ValidateEmail(ContactEmail);

        /// <summary>
        /// Requires a well-formed tax code, a company name, a valid invoice email, the buyer's name
        /// and ID, and no lookup in progress. Addresses, contact email and legal representative are
        /// not part of it.
        /// </summary>
        public bool IsInformationReady => HasTaxCode && !IsGettingInformation && HasCompanyName && IsValidInvoiceEmail && HasBuyerFullName && HasBuyerIdNumber;
        /// <summary>
        /// Stricter than IsInformationReady: it also needs IsAllowSubmit and a ticked policy
        /// checkbox.
        /// </summary>
        public bool CanExecute => IsInformationReady && IsAllowSubmit && (CheckedPolicy ?? false);
        #endregion

        #region METHOD
        /// <summary>
        /// Hides validation errors for a field the user has not touched yet, unless
        /// ForceValidateAll is on. Any other property, or a touched field, goes straight to the
        /// base class's errors.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (propertyName == nameof(CompanyName) && !_companyNameTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            if (propertyName == nameof(TaxCode) && !_taxCodeTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(InvoiceAddress) && !_invoiceAddressTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(InvoiceEmail) && !_invoiceEmailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(ContactAddress) && !_contactAddressTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(ContactEmail) && !_contactEmailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(LegalRepresentativeName) && !_legalRepresentativeNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(BuyerFullName) && !_buyerFullNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(BuyerIdNumber) && !_buyerIdNumberTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Does nothing without a navigation service, and it checks that before popping, so
        /// BackStack is left intact. Otherwise it pops the latest entry and navigates with that
        /// entry's own navigation service, which may differ from this one.
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            try
            {
                if (_navigationService is null)
                {
                    return;
                }

                if (BackStack.TryPop(out var next))
                {
                    next.NavigationService?.NavigateTo(next.ViewModelToBack);

                    if (next.ViewModelToBack is GPAPlanPricingEnterpriseSelectedV2ViewModel)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Any thrown check or failed call lands in the catch, which shows the QR failure hint. The
        /// loading indicator is closed in finally on every path, including the early return for a
        /// missing plan.
        /// </summary>
        [RelayCommand]
        private async Task Submit()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(_navigationService, nameof(_navigationService));
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model, nameof(PlanBillingSharedDataV2Model));
                ArgumentNullException.ThrowIfNull(CacheService, nameof(CacheService));

                if (PlanBillingSharedDataV2Model.SelectedPlanInfo == null)
                {
                    Logger.Error("SELECTED PLAN INFO IS NULL");
                    GPAHelper.ShowHintErrorBaseSystemtray();
                    return;
                }

                // UPDATE DATA
                var sharedData = PlanBillingSharedDataV2Model;

                // Copies every form field into the current account and marks the role as
                // ENTERPRISE. This happens before the bill is created, so the account keeps these
                // values even if creation later fails.
                if (sharedData.AuthSharedDataModel?.CurrentAccount is { } currentAccount)
                {
                    currentAccount.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                    currentAccount.TaxCode = TaxCode;
                    currentAccount.CompanyName = CompanyName;
                    currentAccount.InvoiceAddress = InvoiceAddress;
                    currentAccount.InvoiceEmail = InvoiceEmail;
                    currentAccount.ContactAddress = ContactAddress;
                    currentAccount.ContactEmail = ContactEmail;
                    currentAccount.PhoneNumber = PhoneNumber;
                    currentAccount.LegalRepresentativeName = LegalRepresentativeName;
                    currentAccount.BuyerFullName = BuyerFullName;
                    currentAccount.BuyerIdNumber = BuyerIdNumber;
                }

                // Replaces the selected item with the catalog item for the current industry that
                // has the same plan suffix. The suffix is the text after the last '-'. For
                // example, "X-Y-PRO" gives "PRO", and a code with no '-' gives the whole code,
                // because LastIndexOf returns -1 and the slice starts at 0.
                if (sharedData.ApiBillingItemDataList?.Count > 0)
                {
                    var planType = PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI?.ItemCode ?? "";

                    var planNameSelected = planType[(planType.LastIndexOf('-') + 1)..];

                    var planNameFilterTarget = string.Empty;
                    var itemCodeFilterTarget = string.Empty;

                    // The default branch comes first but covers every industry except YT_GD, TC_BH
                    // included. Items are filtered by the BIZ_ON_DEMAND prefix, ignoring case, and
                    // the first exact, case-sensitive suffix match wins. If nothing matches,
                    // ItemDataAPI keeps its current item.
                    switch (PlanBillingSharedDataV2Model.EnterpriseIndustry)
                    {
                        default:

                            var itemCodeTCBHList = sharedData.ApiBillingItemDataList.Where(x => !string.IsNullOrEmpty(x.ItemCode) && x.ItemCode.ToUpper().StartsWith(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.BIZ_ON_DEMAND.GetDescription(), StringComparison.OrdinalIgnoreCase)).ToList();

                            foreach (var item in itemCodeTCBHList)
                            {
                                itemCodeFilterTarget = item.ItemCode ?? string.Empty;

                                planNameFilterTarget = itemCodeFilterTarget[(itemCodeFilterTarget.LastIndexOf('-') + 1)..];

                                if (planNameFilterTarget.Equals(planNameSelected))
                                {
                                    if (PlanBillingSharedDataV2Model.SelectedPlanInfo != null)
                                    {
                                        PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI = item;
                                    }

                                    break;
                                }
                            }
                            break;
                        // Education and healthcare companies match against the EDUMED_ON_DEMAND
                        // catalog instead, with the same suffix rule.
                        case GPAAuthEnum.EnterpriseIndustry.YT_GD:

                            var itemCodeYTGDList = sharedData.ApiBillingItemDataList.Where(x => !string.IsNullOrEmpty(x.ItemCode) && x.ItemCode.ToUpper().StartsWith(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.EDUMED_ON_DEMAND.GetDescription(), StringComparison.OrdinalIgnoreCase)).ToList();

                            foreach (var item in itemCodeYTGDList)
                            {
                                itemCodeFilterTarget = item.ItemCode ?? string.Empty;

                                planNameFilterTarget = itemCodeFilterTarget[(itemCodeFilterTarget.LastIndexOf('-') + 1)..];

                                if (planNameFilterTarget.Equals(planNameSelected))
                                {
                                    if (PlanBillingSharedDataV2Model.SelectedPlanInfo != null)
                                    {
                                        PlanBillingSharedDataV2Model.SelectedPlanInfo.ItemDataAPI = item;
                                    }

                                    break;
                                }

                            }

                            break;
                    }
                }

                // CHỈ ÁP DỤNG PLAN MỚI SELECT
                if (PlanBillingSharedDataV2Model?.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.NEW)
                {
                    Logger.Debug("BUY PLAN [NEW]");
                }
                else
                {
                    // The current plan's item properties arrive as a JSON string in the first data
                    // entry. A missing response, an empty string or an empty Data list throws, and
                    // the catch turns that into the failure hint.
                    var tbCurrentPlanData = await GPAHelper.GetCurrentTBFromSettingAccountProfileAsync() ?? throw new ArgumentNullException("tbCurrentPlanData");

                    // Từ GPA v2, trường này được GetCurrentTBFromSettingAccountProfileAsync trả về
                    var itemPropsStr = tbCurrentPlanData.Data?[0].ItemProperties;

                    ArgumentException.ThrowIfNullOrEmpty(itemPropsStr, nameof(itemPropsStr));

                    var currentPlanItemPropsList = JsonConvert.DeserializeObject<List<GPATrustedBillingsItemDataObj>>(itemPropsStr) ?? new List<GPATrustedBillingsItemDataObj>();

                    var currentPlanSelected = currentPlanItemPropsList.FirstOrDefault() ?? new GPATrustedBillingsItemDataObj();

                    // Bắt buộc
                    // Check for what new Type to apply new Action
                    sharedData.RelatedBillIdAPI = currentPlanSelected.Id;

                    Logger.Debug($" CURRENT PRICE {PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI} - PREV PRICE {currentPlanSelected.UnitPrice}");

                    // Compares the selected total with the current plan's unit price. For example,
                    // 500 against 300 gives UPGRADE and 200 against 300 gives DOWNGRADE. Equal
                    // prices, or a null total (where both lifted comparisons are false), give
                    // RENEW.
                    if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI > currentPlanSelected.UnitPrice)
                    {
                        Logger.Debug("BUY PLAN [UPGRADE]");
                        sharedData.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE;
                    }
                    else if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI < currentPlanSelected.UnitPrice)
                    {
                        Logger.Debug("BUY PLAN [DOWNGRADE]");
                        sharedData.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.DOWNGRADE;
                    }
                    else
                    {
                        Logger.Debug("BUY PLAN [RENEW]");
                        sharedData.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.RENEW;
                    }
                }

                // CREATE BILL
                bool IsCreateBillSuccess = await GPAHelper.PlanPricingCreateBill(sharedData, CacheService);

                // Navigation and the BackStack push happen only after a successful bill. The
                // pushed entry lets Back from the payment view return to this instance with its
                // fields intact.
                if (IsCreateBillSuccess)
                {
                    PlanPricingPaymentVM = new GPAPlanPricingPaymentV2ViewModel(_navigationService, this, sharedData);
                    _navigationService.NavigateTo(PlanPricingPaymentVM);

                    BackStack.Push(new BackToViewArgs(_navigationService, this));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"], BalloonIcon.Error, 5000);
                Logger.Error(ex);
            }
            finally
            {
                // Closes the loading indicator that the bill flow may have opened, whether Submit
                // succeeded, returned early or threw.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Concurrent executions are allowed, so a second click can start another lookup while one
        /// is pending. Whichever finishes last writes the fields. The finally block runs after
        /// every return below, so IsGettingInformation, RequiredFieldEnabled and IsAllowSubmit are
        /// always restored.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task GetInformation()
        {
            var hintMessage = GPALanguagesHelper.Instance.Text["LoadTaxInfoFailed"];

            try
            {
                // A blank or malformed code shows the inline tax code error and makes no API call.
                if (!HasTaxCode)
                {
                    Logger.Error("INVLAID TAX CODE " + TaxCode);

                    IsShowErrorTaxCode = true;
                    ErrorMessageTaxCode = GPALanguagesHelper.Instance.Text["InvalidTaxCode"];

                    return;
                }

                // Blocks submission and disables the inputs before the await, so nothing can be
                // submitted against half-loaded data.
                IsAllowSubmit = false;
                IsGettingInformation = true;
                IsInformationFetched = false;
                RequiredFieldEnabled = false;
                IsEnableCompanyName = false;

                var taxInfoResp = await GPAAPIManagement.TaxInfo.Instance.GetTaxInfoAsync(TaxCode ?? string.Empty);

                if (taxInfoResp == null)
                {
                    Logger.Error("GET TAX INFO RESP IS NULL");

                    GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Error, 5000);

                    return;
                }

                // Only a failure whose IsExpiredRefreshToken is false stops here. Other failures
                // fall through to the list checks below.
                if (!taxInfoResp.IsSuccess && taxInfoResp.IsExpiredRefreshToken == false)
                {
                    GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Error, 5000);

                    return;
                }

                if (taxInfoResp.TaxInformations.Count == 0)
                {
                    Logger.Error("LIST DATA TAX INFO IS EMPTY");

                    GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Error, 5000);

                    return;
                }

                // Picks the entry whose company tax code equals the typed code exactly, with an
                // ordinal, case-sensitive comparison. A response containing only other codes is
                // treated as not found.
                var taxInfoData = taxInfoResp.TaxInformations.FirstOrDefault(t => !string.IsNullOrEmpty(t.CompanyInfo?.TaxCode) && string.Equals(t.CompanyInfo?.TaxCode, TaxCode));

                if (taxInfoData == null)
                {
                    Logger.Error($"NOT FOUND {TaxCode} IN LiST TAX INFO DATA");

                    GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Error, 5000);

                    return;
                }

                // Check if CompanyName is assigned or not
                CompanyName = taxInfoData?.CompanyInfo?.OfficialName;

                // SET CAN SUBMIT
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    IsEnableCompanyName = false;
                }
                else
                {
                    IsEnableCompanyName = true;
                }

                // Each field prefers the lookup's value and falls back to the account's stored
                // value when the lookup has none. Phone numbers lose spaces and dots, for example
                // "028 1234.5678" becomes "02812345678".
                InvoiceAddress = taxInfoData?.CompanyInfo?.Address ?? PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.InvoiceAddress;
                InvoiceEmail = taxInfoData?.CompanyInfo?.Email ?? PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.InvoiceEmail;
                LegalRepresentativeName = taxInfoData?.LegalInfo?.FullName ?? PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.LegalRepresentativeName;
                PhoneNumber = taxInfoData?.CompanyInfo?.Phone?.Replace(" ", string.Empty).Replace(".", string.Empty).Trim() ?? PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.PhoneNumber;


                // Company name and tax code are written to the account unconditionally. Address,
                // email and representative are written only when non-empty, so an empty result
                // never erases a stored value.
                if (PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount != null)
                {
                    PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.CompanyName = CompanyName;
                    PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.TaxCode = TaxCode;

                    if (!string.IsNullOrEmpty(InvoiceAddress))
                    {
                        PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.InvoiceAddress = InvoiceAddress;
                    }

                    if (!string.IsNullOrEmpty(InvoiceEmail))
                    {
                        PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.InvoiceEmail = InvoiceEmail;
                    }

                    if (!string.IsNullOrEmpty(LegalRepresentativeName))
                    {
                        PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount.LegalRepresentativeName = LegalRepresentativeName;
                    }
                }

                // Healthcare and education map to YT_GD, and every other industry type, including
                // an unknown code, maps to TC_BH.
                GPAHelperEnum.IndustryType enterpriseIndustry = GPAHelper.GetIndustryEnterprise(taxInfoData?.GetPrimaryIndustryCode ?? string.Empty);

                Logger.Warn($"TAX CODE {TaxCode} INDUSTRY TYPE ({enterpriseIndustry})");

                EnterpriseIndustry = enterpriseIndustry switch
                {
                    GPAHelperEnum.IndustryType.HEALTHCARE or GPAHelperEnum.IndustryType.EDUCATION => GPAAuthEnum.EnterpriseIndustry.YT_GD,
                    _ => GPAAuthEnum.EnterpriseIndustry.TC_BH
                };

                // UPDATE DATA
                if (PlanBillingSharedDataV2Model is { } planBillingShared)
                {
                    planBillingShared.EnterpriseIndustry = EnterpriseIndustry;
                }

                // END UPDATE DATA
                IsInformationFetched = true;
                // Recorded only on full success, which enables the submit recheck in
                // OnTaxCodeChanged for later edits.
                _lastConfirmedTaxCode = TaxCode;
            }
            catch (Exception ex)
            {
                Logger.Error("GET INFO COMPANY FAILED", ex);
                GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Error, 5000);
            }
            finally
            {
                // Runs after success, an early return or an exception. It unlocks the inputs,
                // re-enables an empty company name for manual entry and recomputes IsAllowSubmit.
                IsGettingInformation = false;
                OnPropertyChanged(nameof(IsInformationReady));
                RequiredFieldEnabled = true;
                if (string.IsNullOrEmpty(CompanyName))
                {
                    IsEnableCompanyName = true;
                }
                CheckCanSubmit();
            }
        }

        /// <summary>
        /// Shows loading and the invalid-code hint only for a non-empty promo code. The finally
        /// block closes loading even when nothing was shown.
        /// </summary>
        [RelayCommand]
        public async Task ApplyPromoCode()
        {
            try
            {
                if (!string.IsNullOrEmpty(PromoCode))
                {
                    await GPAHelper.ShowLoadingAsync();

                    // Mock api
                    await Task.Delay(3000);

                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PromoCodeInvalid"], BalloonIcon.Error, 5000);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintErrorBaseSystemtray();
                return;
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }


        /// <summary>
        /// Needs the shared model and a non-empty invoice id. If either is missing, or the delete
        /// throws, the command ends without deleting or showing anything.
        /// </summary>
        [RelayCommand]
        public async Task DeleteBill()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model, nameof(PlanBillingSharedDataV2Model));
                ArgumentException.ThrowIfNullOrEmpty(PlanBillingSharedDataV2Model.PlanInvoices.Id, nameof(PlanBillingSharedDataV2Model.PlanInvoices.Id));

                await GPAHelper.DeleteBill(PlanBillingSharedDataV2Model.PlanInvoices.Id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the view through the caller-supplied action, then closes any loading indicator
        /// still open.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// InitializeText reloads the field values from the account, so a language change also
        /// replaces unsaved edits with the stored values.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failure part-way leaves the fields assigned
        /// before it in place.
        /// </summary>
        private void InitializeText()
        {
            try
            {
                // DEFAULT_INFO_DATA
                TaxCode = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.TaxCode;
                // TaxCode is assigned first, because its change hook clears CompanyName. Loading
                // the name afterwards keeps the stored name.
                CompanyName = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.CompanyName;
                InvoiceAddress = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.InvoiceAddress;
                InvoiceEmail = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.InvoiceEmail;
                LegalRepresentativeName = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.LegalRepresentativeName;

                ContactAddress = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.ContactAddress;
                ContactEmail = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.ContactEmail;

                PhoneNumber = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.PhoneNumber;

                // The buyer fields come from the account's personal name and number, not from
                // company data.
                BuyerFullName = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.PersonalName;
                BuyerIdNumber = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.PersonalNumber;

                OnPropertyChanged(nameof(TaxCode));
                OnPropertyChanged(nameof(CompanyName));
                OnPropertyChanged(nameof(InvoiceAddress));
                OnPropertyChanged(nameof(InvoiceEmail));
                OnPropertyChanged(nameof(LegalRepresentativeName));
                OnPropertyChanged(nameof(PhoneNumber));

                OnPropertyChanged(nameof(BuyerFullName));
                OnPropertyChanged(nameof(BuyerIdNumber));

                PlanBillingSharedDataV2Model?.SelectedPlanInfo.InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Called once from the constructor. For CHANGE, the selected plan's IsPayAsYouGo flag
        /// picks the direction of the move. Any action type not listed leaves the section null, and
        /// CheckCanSubmit then uses only the general rule.
        /// </summary>
        private void LoadSectionPlanDetail()
        {
            try
            {

                if (_navigationService is null || PlanBillingSharedDataV2Model is null)
                {
                    return;
                }

                // Each action has its plan detail section. A change moves between the
                // pay-as-you-go plan and a normal one; for other types CurrentPlanDetailSection
                // stays null.
                if (PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.NEW)
                {
                    CurrentPlanDetailSection = new GPAPlanPricingPlanDetailNewViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                }
                else if (PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.RENEW)
                {
                    CurrentPlanDetailSection = new GPAPlanPricingPlanDetailRenewViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                }
                else if (PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE)
                {
                    CurrentPlanDetailSection = new GPAPlanPricingPlanDetailUpgradeViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                }
                else if (PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.DOWNGRADE)
                {
                    CurrentPlanDetailSection = new GPAPlanPricingPlanDetailDowngradeViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                }
                else if (PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.CHANGE)
                {
                    CurrentPlanDetailSection = PlanBillingSharedDataV2Model.SelectedPlanInfo.IsPayAsYouGo
                        ? new GPAPlanPricingPlanDetailNormalToPayAsGoViewModel(_navigationService, this, PlanBillingSharedDataV2Model)
                        : new GPAPlanPricingPlanDetailPayAsGoToNormalViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A new pay-as-you-go plan also needs its plan detail section's CanContinue, and one in a
        /// change, renewal or upgrade an amount chosen there; every other plan and section takes
        /// the general rule. Nothing changes while AuthSharedDataModel is
        /// null.
        /// </summary>
        public void CheckCanSubmit()
        {
            try
            {
                // Without AuthSharedDataModel, IsAllowSubmit keeps whatever the calling hook last
                // set.
                if (PlanBillingSharedDataV2Model?.AuthSharedDataModel != null)
                {
                    if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.IsPayAsYouGo == true
                        && CurrentPlanDetailSection is GPAPlanPricingPlanDetailNewViewModel planDetail)
                    {
                            // Same as the general rule below, plus the new-plan section's
                            // CanContinue, which must be exactly true.
                            IsAllowSubmit = (planDetail.CanContinue == true
                            && CheckedPolicy == true
                            && IsValidContactEmail
                            && IsValidInvoiceEmail
                            && HasTaxCode
                            && HasCompanyName
                            && HasBuyerFullName
                            && HasBuyerIdNumber);
                    }
                    else
                    {
                        // The general rule: a ticked policy, valid emails, a well-formed tax code,
                        // a company name and both buyer fields. Addresses and the legal
                        // representative are not checked.
                        IsAllowSubmit = (CheckedPolicy == true
                        && IsValidContactEmail
                        && IsValidInvoiceEmail
                        && HasTaxCode
                        && HasCompanyName
                        && HasBuyerFullName
                        && HasBuyerIdNumber);

                    }

                    // A pay-as-you-go plan reached by a change, renewal or upgrade also waits for the
                    // amount chosen in its section, which the bill carries.
                    var amountCalculator = CurrentPlanDetailSection switch
                    {
                        GPAPlanPricingPlanDetailNormalToPayAsGoViewModel change => change.TopupSignatureV2ViewModel,
                        GPAPlanPricingPlanDetailRenewViewModel renew => renew.TopupSignatureV2ViewModel,
                        GPAPlanPricingPlanDetailUpgradeViewModel upgrade => upgrade.TopupSignatureV2ViewModel,
                        _ => null,
                    };
                    // Only the three listed section types expose a TopupSignatureV2ViewModel. For
                    // them, submit also needs a chosen amount option.
                    if (amountCalculator != null)
                    {
                        IsAllowSubmit = IsAllowSubmit && amountCalculator.SelectedAmountOption != null;
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On any error, submission is blocked rather than left in an unknown state.
                IsAllowSubmit = false;
            }


        }

        partial void OnReferralCodeChanged(string? value)
        {
            // Only a non-empty code is copied to the selected plan, so clearing the field keeps the
            // previous code there.
            bool hasReferralCode = !string.IsNullOrEmpty(value);

            if (hasReferralCode)
            {
                // The code is written into the shared selected plan, which is what the bill flow
                // later reads. It is skipped when there is no selected plan.
                if (PlanBillingSharedDataV2Model?.SelectedPlanInfo is { } selectedPlanInfo)
                {
                    selectedPlanInfo.ReferralCode = value;
                }
            }
        }
        #endregion
    }
}
