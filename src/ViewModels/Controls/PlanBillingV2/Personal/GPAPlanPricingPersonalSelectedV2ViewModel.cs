using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Personal
{
    /// <summary>
    /// Represents the view model for the selected personal PlanPricing V2, implementing business logic and cache service
    /// accessors for payment plan processing and user data management.
    /// </summary>
    /// <remarks>This view model aggregates user authentication, invoice, and payment plan data, coordinating
    /// between UI components and service layers. The <see cref="CacheService"/> property exposes a keyed selection cache
    /// service for advanced scenarios, allowing direct manipulation of cached payment plan selections.</remarks>
    public partial class GPAPlanPricingPersonalSelectedV2ViewModel : GPABaseViewModel
    {
        #region Constructor, Variables, Properties

        /// <summary>
        /// The logger name is the type name with its namespace removed.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPersonalSelectedV2ViewModel)));
        /// <summary>
        /// Resolved once, at field initialization. If App.ServiceProvider is null, this field is
        /// null and Submit throws when it checks the cache service.
        /// </summary>
        public GPAISelectionCacheService? CacheService = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("PaymentPlan");
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Gets or sets the parent view model.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel? _parentViewModel;

        /// <summary>
        /// Gets or sets the shared plan billing data.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model? _planBillingSharedDataV2Model;

        /// <summary>
        /// Gets or sets the currently displayed plan detail section in the user interface.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel? _currentPlanDetailSection;

        /// <summary>
        /// Gets a value indicating whether the citizen ID field has been completed.
        /// </summary>
        public bool HasCitizenId => !string.IsNullOrWhiteSpace(CitizenId);

        /// <summary>
        /// Gets a value indicating whether the full name field has been completed.
        /// </summary>
        public bool HasFullName => !string.IsNullOrWhiteSpace(FullName);

        /// <summary>
        /// Gets or sets whether the form can be submitted.
        /// </summary>
        [ObservableProperty]
        private bool? _canSubmit = false;

        /// <summary>
        /// Gets whether the policy checkbox has been checked by the user.
        /// </summary>
        [ObservableProperty]
        private bool? _checkedPolicy = false;

        /// <summary>
        /// Gets whether an invoice address has been provided.
        /// </summary>
        public bool HasInvoiceAddress => !string.IsNullOrWhiteSpace(InvoiceAddress);

        /// <summary>
        /// Gets whether an invoice email address has been provided.
        /// </summary>
        public bool HasInvoiceEmail => !string.IsNullOrWhiteSpace(InvoiceEmail);

        /// <summary>
        /// Gets whether the invoice email address is valid (either empty or properly formatted).
        /// </summary>
        public bool IsValidInvoiceEmail => !HasInvoiceEmail || GPAHelper.ValidateEmail(InvoiceEmail!);

        /// <summary>
        /// Gets or sets the payment view model shown after the bill is created.
        /// </summary>
        [ObservableProperty]
        private GPAPlanPricingPaymentV2ViewModel? _planPricingPaymentVM;

        /// <summary>
        /// Gets or sets the bill prefix.
        /// </summary>
        [ObservableProperty]
        private string? _prefixBill;

        /// <summary>
        /// Gets or sets the citizen ID for the user.
        /// </summary>
        [ObservableProperty]
        private string? _citizenId;

        /// <summary>
        /// Gets or sets the full name of the user or entity.
        /// </summary>
        [ObservableProperty]
        private string? _fullName;

        /// <summary>
        /// Gets or sets the invoice address.
        /// </summary>
        [ObservableProperty]
        private string? _invoiceAddress;

        /// <summary>
        /// Gets or sets the invoice email address.
        /// </summary>
        [ObservableProperty]
        private string? _invoiceEmail;

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        [ObservableProperty]
        private string? _phoneNumber;

        /// <summary>
        /// Gets or sets the selected promo code
        /// </summary>
        [ObservableProperty]
        private string? _promoCode;

        /// <summary>
        /// Gets or sets the referral code entered by the user.
        /// </summary>
        [ObservableProperty]
        private string? _referralCode;

        /// <summary>
        /// Gets or sets whether the bill needs to be deleted.
        /// </summary>
        [ObservableProperty]
        private bool? _needDeleteBill = false;

        #endregion

        /// <summary>
        /// Initializes a new instance of the GPAPlanPricingPersonalSelectedV2ViewModel class.
        /// </summary>
        /// <remarks>This constructor sets up the view model with the necessary services and context data
        /// required for displaying and managing pricing plans for billing. It prefills the personal and invoice
        /// fields from the current account, loads the plan detail section and evaluates whether the form can be
        /// submitted.</remarks>
        /// <param name="navigationService">The navigation service used to control navigation flow between pages or views within the application.</param>
        /// <param name="parentViewModel">The parent view model that provides context or data to this view model. Can be null if there is no parent
        /// context.</param>
        /// <param name="planBillingSharedDataV2Model">An instance of GPAPlanBillingSharedDataV2Model containing shared data related to billing plans.</param>
        public GPAPlanPricingPersonalSelectedV2ViewModel(GPANavigationService navigationService, GPABaseViewModel? parentViewModel, GPAPlanBillingSharedDataV2Model? planBillingSharedDataV2Model)
        {
            // Activating the recipient lets the messenger deliver messages to Receive.
            IsActive = true;

            // The role swap button is hidden while this screen is active.
            AppModelBase.IsSwapRoleButtonVisible = false;

            CheckedPolicy = false;

            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            if(PlanBillingSharedDataV2Model != null)
            {
                // The fields are prefilled from the current account. Each change handler fires
                // during this prefill, before the plan detail section exists.
                CitizenId = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.PersonalNumber;
                FullName = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.PersonalName;
                InvoiceAddress = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.CurrentAddress;
                InvoiceEmail = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.ContactEmail;
            }

            // The section must be loaded before CheckCanSubmit, because the submit rule depends on
            // which section is shown.
            LoadSectionPlanDetail();

            // 当调用构造函数时，会初始化一次CanSubmit，但是初始化值时还未有值，所以在构造函数中不会执行CheckCanSubmit
            // 因为使用构造函数时会带入默认数值且没有Input为空的情况，但下面会覆盖使用CanSubmit的值，
            // 所以构造函数时，我手动判断检查一次CanSubmit是否正确
            CheckCanSubmit();

            // The handler stays subscribed to the language singleton. Nothing on this class
            // unsubscribes it, so the instance stays reachable through that event.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        #region Commands

        /// <summary>
        /// Returns the user to the previous view if navigation history is available.
        /// </summary>
        /// <remarks>If the previous view is an instance of the same view model, the method exits early.
        /// Any exceptions encountered during navigation are logged.</remarks>
        [RelayCommand]
        public void Back()
        {
            try
            {
                if (_navigationService == null)
                    return;

                // Back only acts when the shared back stack has an entry. An empty stack leaves
                // the view unchanged.
                if (BackStack.TryPop(out var prevView))
                {
                    prevView.NavigationService?.NavigateTo(prevView.ViewModelToBack);

                    // The pop and navigation have already happened before this check, so returning
                    // here only ends the method early.
                    if (prevView.ViewModelToBack is GPAPlanPricingPersonalSelectedV2ViewModel)
                        return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Handles the process of selecting a payment plan and submitting the associated billing or plan pricing
        /// information.
        /// </summary>
        /// <remarks>If the selected plan info is unavailable, the method shows an error hint and exits early
        /// without performing further actions. This command is typically used in scenarios where a user
        /// confirms their plan selection and requires backend processing of the chosen pricing and billing
        /// details.</remarks>
        /// <returns>A task that represents the asynchronous submit operation.</returns>
        [RelayCommand]
        private async Task Submit()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(_navigationService);
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model);
                ArgumentNullException.ThrowIfNull(CacheService);

                if (PlanBillingSharedDataV2Model.SelectedPlanInfo == null)
                {
                    Logger.Error("SELECTED PLAN INFO IS NULL");

                    GPAHelper.ShowHintErrorBaseSystemtray();
                    return;
                }

                var planBillingSharedDataV2Model = PlanBillingSharedDataV2Model;

                var currentAccount = planBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount;
                // The buyer and invoice fields are written back onto the shared account object
                // before the bill is created. Without a current account, the bill is created from
                // whatever that account already held.
                if (currentAccount != null)
                {
                    // Confirming on this screen switches the account's role to PERSONAL, even when
                    // it held another role before.
                    currentAccount.UserRole = GPAAuthEnum.UserRole.PERSONAL;

                    currentAccount.CurrentAddress = InvoiceAddress;
                    currentAccount.ContactEmail = InvoiceEmail;
                    currentAccount.PhoneNumber = PhoneNumber;
                    currentAccount.BuyerFullName = FullName;
                    currentAccount.BuyerIdNumber = CitizenId;
                }

                // 这里需要知道之前账号有没有购买过资费计划
                // 如果没有购买过资费计划的话，此时会是购买
                // 反之亦然
                if(PlanBillingSharedDataV2Model.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.NEW)
                {
                    // 此时没有Tb的资费计划，也就是
                    // New -> New
                    Logger.Debug(">>>>> NEW");
                }
                else
                {
                    // 此时是有Tb，下面要判断是
                    // Tb -> Upgrade
                    // Tb -> Down
                    // Tb -> Renew

                    // TB计划
                    var tbCurrentPlanData = await GPAHelper.GetCurrentTBFromSettingAccountProfileAsync(false);
                    ArgumentNullException.ThrowIfNull(tbCurrentPlanData);

                    // 获取的Current Plan Data是没问题的
                    // 因为其他账号是获取另外一个接口，所以是不会拿到错误的数据
                    // 拿到当下账号TB的Current Plan Data
                    var itemPropsStr = tbCurrentPlanData.Data?[0].ItemProperties;
                    ArgumentException.ThrowIfNullOrEmpty(itemPropsStr);

                    // ItemProperties holds a JSON array as text. A JSON null yields an empty list,
                    // and an empty list then yields a default item, so RelatedBillIdAPI and
                    // UnitPrice may be left at their defaults instead of failing.
                    var itemPropObjs = JsonConvert.DeserializeObject<List<API.Object.TrustedBillings.Normal.GPATrustedBillingsItemDataObj>>(itemPropsStr) ?? [];
                    var itemPropObj = itemPropObjs.FirstOrDefault() ?? new API.Object.TrustedBillings.Normal.GPATrustedBillingsItemDataObj();

                    // The id of the current plan item is stored on the shared model so that the
                    // bill created below can refer to it.
                    planBillingSharedDataV2Model.RelatedBillIdAPI = itemPropObj.Id;

                    Logger.Debug($" CURRENT PRICE {PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI} - PREV PRICE {itemPropObj.UnitPrice}");

                    // UPGRADE
                    if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI > itemPropObj.UnitPrice)
                    {
                        Logger.Debug(">>>>> UPGRADE");
                        planBillingSharedDataV2Model.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE;
                    }
                    else
                    {
                        // DOWNGRADE
                        if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI < itemPropObj.UnitPrice)
                        {
                            Logger.Debug(">>>>> DOWNGRADE");
                            planBillingSharedDataV2Model.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.DOWNGRADE;
                        }
                        else // RENEW
                        {
                            Logger.Debug(">>>>> RENEW");
                            planBillingSharedDataV2Model.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.RENEW;
                        }
                    }
                }

                // The bill is created with the keyed "PaymentPlan" cache. A false result leaves
                // the user on this screen, with no navigation and no message.
                var result = await GPAHelper.PlanPricingCreateBill(planBillingSharedDataV2Model, CacheService);

                if (result)
                {
                    // The payment view model is given this instance as its parent, so it can reach
                    // back to this screen.
                    PlanPricingPaymentVM = new GPAPlanPricingPaymentV2ViewModel(_navigationService, this, planBillingSharedDataV2Model);

                    _navigationService.NavigateTo(PlanPricingPaymentVM);

                    // This screen is pushed onto the back stack only after navigating, so Back
                    // from the payment step returns here.
                    GPABaseViewModel.BackStack.Push(new BackToViewArgs(_navigationService, this));

                    // The policy box is cleared so that coming back forces it to be accepted again
                    // before another submit.
                    CheckedPolicy = false;
                }
            }
            catch (Exception ex)
            {
                // SHOW MSGBOX
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);

                Logger.Error(ex);
            }
            finally
            {
                // Loading is closed on every path, including the early return for a missing plan
                // and every exception.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Applies the entered promo code asynchronously and displays a hint for invalid codes.
        /// </summary>
        /// <remarks>This method is typically bound to a command in a user interface to handle promo code
        /// validation and feedback.</remarks>
        /// <returns>A task that represents the asynchronous operation of applying the promo code.</returns>
        [RelayCommand]
        public async Task ApplyPromoCode()
        {
            try
            {
                // SHOW PROMO CODE INVALID
                if (!string.IsNullOrEmpty(PromoCode))
                {
                    // SHOW LOADING
                    await GPAHelper.ShowLoadingAsync();

                    // DELAY FOR LOADING
                    await Task.Delay(3000);

                    // SHOW PROMO CODE INVALID HINT
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PromoCodeInvalid"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                GPAHelper.ShowHintErrorBaseSystemtray();
            }
            finally
            {
                // CLOSE LOADING
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Deletes the current plan invoice bill.
        /// </summary>
        /// <remarks>Any exception raised during the operation is ignored. This method is typically bound to
        /// a command in the user interface.</remarks>
        /// <returns>A task that represents the asynchronous delete operation.</returns>
        [RelayCommand]
        public async Task DeleteBill()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(PlanBillingSharedDataV2Model, nameof(PlanBillingSharedDataV2Model));
                // The invoice id must be present, since an empty id throws before any delete call
                // is made. Every exception in this method, the guard failures included, is
                // swallowed.
                ArgumentException.ThrowIfNullOrEmpty(PlanBillingSharedDataV2Model.PlanInvoices.Id, nameof(PlanBillingSharedDataV2Model.PlanInvoices.Id));

                await GPAHelper.DeleteBill(PlanBillingSharedDataV2Model.PlanInvoices.Id);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the LanguageChanged event and initializes localized text elements when the application language changes.
        /// </summary>
        /// <remarks>This method is typically invoked in response to a language change and resets all
        /// relevant UI text to the currently selected language. Exceptions encountered during initialization are logged
        /// but not propagated to the caller.</remarks>
        /// <param name="sender">The source of the event, typically the object raising the LanguageChanged event.</param>
        /// <param name="e">A System.EventArgs instance containing event data related to the language change.</param>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // INITIALIZE ALL TEXT
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region Property Changed

        /// <summary>
        /// Re-evaluates whether the form can be submitted when the policy checkbox changes.
        /// </summary>
        /// <param name="value">The new policy checkbox value.</param>
        partial void OnCheckedPolicyChanged(bool? value)
        {
            // The CheckedPolicy setter is assigned the same value again, and the toolkit setter
            // only notifies on a change. The re-evaluation below is what matters here.
            if (value.HasValue)
                CheckedPolicy = value;

            // Toggling the policy box re-evaluates submit, so the button follows the checkbox
            // state.
            CheckCanSubmit();
        }

        /// <summary>
        /// Raises the property change notification for the citizen ID.
        /// </summary>
        /// <param name="value">The new citizen ID.</param>
        partial void OnCitizenIdChanged(string? value)
        {
            OnPropertyChanged(nameof(CitizenId));
        }

        /// <summary>
        /// Raises the property change notification for the full name.
        /// </summary>
        /// <param name="value">The new full name.</param>
        partial void OnFullNameChanged(string? value)
        {
            OnPropertyChanged(nameof(FullName));
        }

        /// <summary>
        /// Raises the related notifications and re-evaluates whether the form can be submitted when the invoice address changes.
        /// </summary>
        /// <param name="value">The new invoice address.</param>
        partial void OnInvoiceAddressChanged(string? value)
        {
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(HasInvoiceAddress));
            CheckCanSubmit();
        }

        /// <summary>
        /// Raises the related notifications and re-evaluates whether the form can be submitted when the invoice email changes.
        /// </summary>
        /// <param name="value">The new invoice email.</param>
        partial void OnInvoiceEmailChanged(string? value)
        {
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(IsValidInvoiceEmail));
            CheckCanSubmit();
        }

        /// <summary>
        /// Passes a non-empty referral code on to the selected plan info.
        /// </summary>
        /// <param name="value">The new referral code.</param>
        partial void OnReferralCodeChanged(string? value)
        {
            // An empty value is never copied, so clearing the field leaves the last non-empty
            // referral code on the selected plan.
            if (!string.IsNullOrEmpty(value) && PlanBillingSharedDataV2Model?.SelectedPlanInfo != null)
                PlanBillingSharedDataV2Model.SelectedPlanInfo.ReferralCode = value;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Refreshes all localized text in the plan pricing sections based on the current language setting.
        /// </summary>
        /// <remarks>This method updates the display text of the selected plan info. Typically, it is called
        /// after a language change. Any exceptions encountered during the update process are logged.</remarks>
        private void InitializeText()
        {
            try
            {
                // SelectedPlanInfo is dereferenced without a null check. When it is null, the
                // exception is caught and logged below.
                PlanBillingSharedDataV2Model?.SelectedPlanInfo.InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Loads the plan pricing detail section based on the current navigation and plan billing context.
        /// </summary>
        /// <remarks>This method updates the plan pricing detail section according to the current plan
        /// action type. If the navigation service or plan billing data is unavailable, the method exits without
        /// further action. Exceptions encountered during section loading are logged but not propagated.</remarks>
        private void LoadSectionPlanDetail()
        {
            try
            {
                if (_navigationService == null || PlanBillingSharedDataV2Model == null)
                    return;

                // VIEW TYPE
                switch (PlanBillingSharedDataV2Model.PlanActionShowType)
                {
                    case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                        CurrentPlanDetailSection = new GPAPlanPricingPlanDetailNewViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.RENEW:
                        CurrentPlanDetailSection = new GPAPlanPricingPlanDetailRenewViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE:
                        CurrentPlanDetailSection = new GPAPlanPricingPlanDetailUpgradeViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.DOWNGRADE:
                        CurrentPlanDetailSection = new GPAPlanPricingPlanDetailDowngradeViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                        break;
                    // A change moves between the pay-as-you-go plan and a normal one.
                    case GPAPlanBillingV2Enum.PlanActionShowType.CHANGE:
                        CurrentPlanDetailSection = PlanBillingSharedDataV2Model.SelectedPlanInfo.IsPayAsYouGo
                            ? new GPAPlanPricingPlanDetailNormalToPayAsGoViewModel(_navigationService, this, PlanBillingSharedDataV2Model)
                            : new GPAPlanPricingPlanDetailPayAsGoToNormalViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Determines whether the form can be submitted based on the validity of the provided personal and invoice information.
        /// </summary>
        /// <remarks>The submit state is only evaluated when the authentication data model is available.
        /// It checks the presence and validity of the citizen ID, full name, invoice address, and email as
        /// well as the acceptance of the policy checkbox. When the new plan detail section is shown, that section
        /// must also allow continuing; a pay-as-you-go plan in a change, renewal or upgrade section needs an
        /// amount chosen there.</remarks>
        public void CheckCanSubmit()
        {
            try
            {
                // Without authentication data, CanSubmit is left unchanged. It stays false from
                // initialization until that data exists.
                if (PlanBillingSharedDataV2Model?.AuthSharedDataModel != null)
                {
                    // The invoice email may be empty, since IsValidInvoiceEmail is true when
                    // nothing is entered. If it is filled in, it must be well formed. The policy
                    // must be exactly true, because null counts as not accepted.
                    CanSubmit = HasCitizenId && HasFullName && HasInvoiceAddress && IsValidInvoiceEmail && CheckedPolicy == true;

                    // When the new plan detail section is shown, its CanContinue must also be
                    // true, on top of every field rule above.
                    if (CurrentPlanDetailSection is GPAPlanPricingPlanDetailNewViewModel)
                    {
                        CanSubmit = ((GPAPlanPricingPlanDetailNewViewModel)CurrentPlanDetailSection).CanContinue == true && CheckedPolicy == true && HasCitizenId && HasFullName && HasInvoiceAddress && IsValidInvoiceEmail;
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
                    if (amountCalculator != null)
                    {
                        CanSubmit = CanSubmit == true && amountCalculator.SelectedAmountOption != null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                CanSubmit = false;
            }
            finally
            {
                // Notification is raised even when the value did not change, so the binding
                // refreshes after an exception too.
                OnPropertyChanged(nameof(CanSubmit));
            }
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Receives a message from the messenger service.
        /// </summary>
        /// <remarks>Messages are currently ignored.</remarks>
        /// <param name="messageViewModelService">The message object containing the notification or data to be processed by the recipient.</param>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {

        }

        #endregion
    }
}
