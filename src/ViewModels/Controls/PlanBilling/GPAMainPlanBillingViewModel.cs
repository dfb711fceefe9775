/*
 * Backs the plans-and-billing screen. The fullest constructor takes the shared plan/billing and
 * auth data, works out the pay-as-you-sign flag, subscribes to language changes and fills the
 * label texts and member total. Commands open the filter and edit dialogs modally, or navigate to
 * the package or dashboard screens and push the parent view model onto BackStack. On a
 * SWITCHED_ACCOUNT message, Receive swaps in the new account, recomputes the flag, labels and
 * member total, regenerates the billings and re-subscribes to language changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.PlanBilling;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.PlanBilling
{
    public partial class GPAMainPlanBillingViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        #region Private fields
        /// <summary>
        /// Stays null when the parameterless constructor is used. Every command checks it first and
        /// then returns or does nothing.
        /// </summary>
        private readonly GPANavigationService? _navigationService;
        /// <summary>
        /// The logger is named after the type without its namespace. Each command logs any
        /// exception it catches and does not rethrow it.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainPlanBillingViewModel)));
        #endregion

        #region Public properties

        /// <summary>
        /// Its CurrentAccount picks the label texts and the personal or enterprise branch in
        /// UpgradePlan. Receive overwrites CurrentAccount on this same shared instance.
        /// </summary>
        [ObservableProperty]
        [property: AllowNull]
        private GPAAuthSharedDataModel _authSharedDataModel;

        [ObservableProperty]
        [property: AllowNull]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

        /// <summary>
        /// Set through an "as" cast, so it is null when the parent is not a GPAMainCertViewModel.
        /// In that case GoToDashboard does nothing and UpgradePlan pushes a null parent.
        /// </summary>
        [ObservableProperty]
        [property: AllowNull]
        private GPAMainCertViewModel _parentViewModel;

        public Action? CloseAction { get; set; }

        /// <summary>
        /// Typed as object because it holds either the localized "NoLimit" text or the plan usage
        /// count.
        /// </summary>
        [ObservableProperty]
        [property: AllowNull]
        private object _totalMembers;

        /// <summary>
        /// True when the account's role level is either pay-as-you-sign level. The constructor
        /// forces it to false for enterprise USER accounts, but Receive recomputes it from the role
        /// level alone.
        /// </summary>
        [ObservableProperty]
        [property: AllowNull]
        private bool? _isPayAsSign = false;

        /// <summary>
        /// These setters raise no change notification. After InitilizeText runs, callers raise
        /// OnPropertyChanged themselves, as OnLanguageChanged and Receive do.
        /// </summary>
        public string EmailLabelText { get; private set; } = string.Empty;
        public string AddressLabelText { get; private set; } = string.Empty;
        public string AccountNameLabelText { get; private set; } = string.Empty;
        public string DocumentNumLabelText { get; private set; } = string.Empty;

        #endregion


        #region Constructors
        /// <summary>
        /// Leaves the navigation service and the shared data null, so every command returns early.
        /// </summary>
        public GPAMainPlanBillingViewModel()
        {
            IsActive = true;
        }

        /// <summary>
        /// Takes no plan billing data and does not subscribe to language changes or compute
        /// TotalMembers. The label texts stay empty.
        /// </summary>
        public GPAMainPlanBillingViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel authSharedDataModel)
        {
            _navigationService = navigationService;
            AppModelBase.WindowTitle = "Plans And Billing";
            AuthSharedDataModel = authSharedDataModel;
            AppModelBase.IsSwapRoleButtonVisible = true;
            IsActive = true;
        }

        public GPAMainPlanBillingViewModel(GPANavigationService navigationService, GPAPlanBillingSharedDataModel sharedDataModel, GPAAuthSharedDataModel authSharedDataModel, GPABaseViewModel parentViewModel)
        {
            _navigationService = navigationService;
            PlanBillingSharedDataModel = sharedDataModel;
            AppModelBase.WindowTitle = "Plans And Billing";
            AuthSharedDataModel = authSharedDataModel;
            // For example, role level ENTERPRISE_PAY_AS_YOU_SIGN gives true. The check below then
            // resets it to false if the enterprise user type is USER.
            IsPayAsSign = AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN || AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;

            if (AuthSharedDataModel?.CurrentAccount?.EnterpriseUserType == GPAAuthEnum.EnterpriseUserType.USER)
            {
                IsPayAsSign = false; // For enterprise users, set IsPayAsSign to false
            }

            AppModelBase.IsSwapRoleButtonVisible = true;
            ParentViewModel = parentViewModel as GPAMainCertViewModel;
            // Subscribes to the singleton's event. Receive later removes and re-adds this same
            // handler.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            // Fills the label texts and TotalMembers from the shared data assigned just above, so
            // it must come after those assignments.
            RefreshTotalMembers();
            IsActive = true;
        }

        #endregion



        #region Command

        [RelayCommand]
        public void BillingsFilter()
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                GPAMainDigalogViewModel dialogSwitchAccountViewModel = new(_navigationService, GPAGUIEnum.DialogAction.HISTORY_INVOICES_FILTER);
                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = dialogSwitchAccountViewModel,
                    Owner = System.Windows.Application.Current.MainWindow
                };

                // The filter dialog works on the current page of billings, or on an empty
                // collection when no shared data is set.
                GPADialogPlanBillingSharedDataModel dialogPlanBillingSharedDataModel = new GPADialogPlanBillingSharedDataModel()
                {
                    FilteredBillings = this.PlanBillingSharedDataModel?.PagedBillings ?? new System.Collections.ObjectModel.ObservableCollection<Models.PlanBilling.GPABillingInfoModel>()
                };
                // The lambda captures generalDialog, so the filter view model can close the window
                // that hosts it.
                GPAPlanBillingFilterViewModel planBillingFilterViewModel = new GPAPlanBillingFilterViewModel(_navigationService, dialogPlanBillingSharedDataModel)
                {
                    CloseAction = () => generalDialog.Close()
                };

                dialogSwitchAccountViewModel.NavigateToDialog(planBillingFilterViewModel);

                // Modal in WPF: this call returns only after the dialog closes.
                generalDialog.ShowDialog();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void UpgradePlan()
        {
            try
            {
                if (_navigationService == null || PlanBillingSharedDataModel == null || this.AuthSharedDataModel == null)
                {
                    return;
                }

                // With no current account, neither package screen is opened.
                if (this.AuthSharedDataModel.CurrentAccount != null)
                {
                    if (this.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                    {
                        GPAPlanBillingPersonalPackageViewModel viewModel = new GPAPlanBillingPersonalPackageViewModel(_navigationService, this);
                        _navigationService.NavigateTo(viewModel);

                        // Pushes the parent, not this view model, as the target to return to.
                        BackStack.Push(new BackToViewArgs((GPANavigationService)_navigationService, ParentViewModel));
                    }
                    else
                    {
                        GPAPlanBillingEnterprisePackageViewModel viewModel = new GPAPlanBillingEnterprisePackageViewModel(_navigationService, this);
                        _navigationService.NavigateTo(viewModel);

                        BackStack.Push(new BackToViewArgs((GPANavigationService)_navigationService, ParentViewModel));
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void GoToDashboard()
        {
            try
            {
                if (_navigationService != null && ParentViewModel != null)
                {
                    // Runs the parent's DetailsCertificateCommand with a null parameter before
                    // navigating to the parent.
                    ParentViewModel.DetailsCertificateCommand.Execute(null);
                    _navigationService.NavigateTo(ParentViewModel);
                    AppModelBase.IsSwapRoleButtonVisible = true;
                    BackStack.Push(new BackToViewArgs((GPANavigationService)_navigationService, ParentViewModel));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void EditBillingInfo()
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                // Declared outside the check so the close lambda can capture generalDialog.
                // Without a current account nothing is created and nothing is shown.
                GPAMainDigalogViewModel? dialogSwitchAccountViewModel = null;
                GPAGeneralDialog? generalDialog = null;
                if (AuthSharedDataModel != null && AuthSharedDataModel.CurrentAccount != null)
                {
                    dialogSwitchAccountViewModel = new(_navigationService, GPAGUIEnum.DialogAction.EIDT_BILLING_INFORMATION);
                    generalDialog = new(GPAHelper.GetDialogStackService())
                    {
                        DataContext = dialogSwitchAccountViewModel,
                        Owner = System.Windows.Application.Current.MainWindow
                    };

                    // Receives this view model, not a copy of its data.
                    GPAPlanBillingEditViewModel billingEditViewModel = new GPAPlanBillingEditViewModel(_navigationService, this)
                    {
                        CloseAction = () => generalDialog.Close()
                    };

                    dialogSwitchAccountViewModel.NavigateToDialog(billingEditViewModel);

                    generalDialog.ShowDialog();

                    Logger.Debug("GO TO EDIT BILLING INFORAMTION DIALOG...");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // Runs even when CloseAction is null, so the loading indicator is still closed.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Recomputes TotalMembers, whose "NoLimit" text is localized, and the labels. It then
        /// raises the label notifications because their setters do not.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {

            RefreshTotalMembers();

            OnPropertyChanged(nameof(DocumentNumLabelText));
            OnPropertyChanged(nameof(AccountNameLabelText));
            OnPropertyChanged(nameof(AddressLabelText));
            OnPropertyChanged(nameof(EmailLabelText));
        }

        private void RefreshTotalMembers()
        {
            InitilizeText();

            // For example, PlanPackage PERSONAL_PAY_AS_YOU_SIGN shows the localized "NoLimit"
            // text. Any other package shows PlanUsage.TotalMembers, and TotalMembers becomes null
            // when no shared data is set.
            if (PlanBillingSharedDataModel?.PlanInfo != null &&
                (PlanBillingSharedDataModel.PlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN ||
                 PlanBillingSharedDataModel.PlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN))
            {
                TotalMembers = GPALanguageService.Instance.GetValue("NoLimit");
            }
            else
            {
                TotalMembers = PlanBillingSharedDataModel?.PlanUsage.TotalMembers;
            }
        }


        private void InitilizeText()
        {
            try
            {
                // With no account, or when IsEnterpriseRole is false, the personal keys are used:
                // Email, Address, FullName and CitizenID. If a lookup throws, the labels assigned
                // before it keep their new values and the rest keep their old ones.
                EmailLabelText = (AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole ?? false) ? GPALanguagesHelper.Instance.Text["InvoiceEmail"] : GPALanguagesHelper.Instance.Text["Email"];
                AddressLabelText = (AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole ?? false) ? GPALanguagesHelper.Instance.Text["InvoiceAddress"] : GPALanguagesHelper.Instance.Text["Address"];
                AccountNameLabelText = (AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole ?? false) ? GPALanguagesHelper.Instance.Text["CompanyName"] : GPALanguagesHelper.Instance.Text["FullName"];
                DocumentNumLabelText = (AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole ?? false) ? GPALanguagesHelper.Instance.Text["TaxCode"] : GPALanguagesHelper.Instance.Text["CitizenID"];


            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #region Message Handler
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            // Only SWITCHED_ACCOUNT is handled; every other message type is ignored.
            switch (messageViewModelService.MessageType)
            {
                case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                    // The type pattern already rules out null, so the second test never changes
                    // the result.
                    if (messageViewModelService.Payload is GPAAccountInfoModel account && account is not null)
                    {
                        if (AuthSharedDataModel != null)
                        {
                            AuthSharedDataModel.CurrentAccount = account;
                        }
                        // Unlike the constructor, this applies no override for enterprise USER
                        // accounts.
                        IsPayAsSign = account.UserRoleLevel == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN || account.UserRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                        // The label texts are set for the new account before these notifications
                        // go out.
                        InitilizeText();
                        OnPropertyChanged(nameof(EmailLabelText));
                        OnPropertyChanged(nameof(AddressLabelText));
                        OnPropertyChanged(nameof(AccountNameLabelText));
                        OnPropertyChanged(nameof(DocumentNumLabelText));

                        if (PlanBillingSharedDataModel != null)
                        {
                            // The billings are replaced with 25 generated entries and the filtered
                            // set is reset to them. Paging is recomputed after the reset, then
                            // TotalMembers and the labels are refreshed for the new account.
                            PlanBillingSharedDataModel.Billings = GPAHelper.BillingGenerator.GenerateBillings(25);
                            PlanBillingSharedDataModel.FilteredBillings.ResetWith(PlanBillingSharedDataModel.Billings);
                            PlanBillingSharedDataModel.UpdatePagingBillings();
                            RefreshTotalMembers();

                            // Any earlier subscription is removed first, so OnLanguageChanged
                            // runs once for a single language change.
                            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
                            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
                        }

                        // Asks the parent, if present, to recalculate with true as its argument.
                        ParentViewModel?.CalculatorAmountAndSigPayAsSign(true);
                        AppModelBase.IsSwapRoleButtonVisible = true;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
