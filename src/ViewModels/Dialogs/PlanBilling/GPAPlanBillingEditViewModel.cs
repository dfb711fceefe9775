/*
 * Backs a dialog that edits the current account's billing details. The constructor fills in name,
 * document number, address and email from the parent plan-billing view model's current account,
 * using personal or company fields according to IsPersonalRole. It also takes the parent's
 * plan-billing shared data model. Each property change marks that field as touched and refreshes
 * IsCanConfirm, and GetErrors hides errors for untouched fields unless ForceValidateAll is set.
 * The confirm command checks the email format, writes back only address and email, logs, then
 * invokes CloseAction. Dispose detaches the language handler subscribed in the constructor.
 */
using System;
using System.Collections;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling;
using ValleVia.Views.Controls.PlanBilling;
using log4net;
using Wpf.Ui.Controls;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Linq;

namespace ValleVia.ViewModels.Dialogs.PlanBilling
{
    public partial class GPAPlanBillingEditViewModel : GPABaseDialogViewModel
    {
        #region Models
        /// <summary>
        /// Assigned from the parent in the constructor, so it stays null when the parent is missing
        /// or of another type.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;
        #endregion

        #region Private Fields
        /// <summary>
        /// Set only by the injecting constructor and null when the default constructor is used.
        /// </summary>
        private readonly GPANavigationService? _navigationService;
        #endregion

        #region View Models
        #region Parent View Model

        /// <summary>
        /// Null when the constructor's parent argument is not a GPAMainPlanBillingViewModel; then
        /// nothing is prefilled and confirm writes nothing back.
        /// </summary>
        [ObservableProperty]
        private GPAMainPlanBillingViewModel? _parentViewModel;
        #endregion
        #endregion

        #region Error Tracking (for improved binding validation)
        /// <summary>
        /// Set true when confirm rejects the email, and cleared when Email changes or the email
        /// passes the check.
        /// </summary>
        [ObservableProperty]
        private bool _isShowError;

        [ObservableProperty]
        private string? _errorMessageEmail;
        #endregion

        #region Validation Tracking Fields
        [ObservableProperty]
        private string? _accountName;
        /// <summary>
        /// The generated setter calls OnAccountNameChanged on any real change, so a non-null
        /// prefill in the constructor already marks the field as touched.
        /// </summary>
        private bool _accountNameTouched;
        /// <summary>
        /// Null and empty are both invalid; whitespace such as " " counts as valid.
        /// </summary>
        public bool IsValidAccountName => !string.IsNullOrEmpty(AccountName);

        [ObservableProperty]
        private string? _documentNumber;
        private bool _documentNumberTouched;
        public bool IsValidDocumentNumber => !string.IsNullOrEmpty(DocumentNumber);

        [ObservableProperty]
        private string? _address;
        private bool _addressTouched;
        public bool IsValidAddress => !string.IsNullOrEmpty(Address);

        [ObservableProperty]
        private string? _email;
        private bool _emailTouched;
        /// <summary>
        /// Only checks for a value; the email format is checked separately by
        /// GPAHelper.ValidateEmail in EditBillingInfoConfirm.
        /// </summary>
        public bool IsValidEmail => !string.IsNullOrEmpty(Email);

        #endregion

        #region Can Confirm Property
        /// <summary>
        /// Computed, so it raises no change notice of its own; each OnXChanged handler raises one
        /// for it.
        /// </summary>
        public bool IsCanConfirm => IsValidAccountName && IsValidDocumentNumber && IsValidAddress && IsValidEmail;

        /// <summary>
        /// When true, GetErrors returns base errors for all four fields even if the user has not
        /// edited them.
        /// </summary>
        public bool ForceValidateAll { get; set; }
        #endregion

        #region Dialog Options
        /// <summary>
        /// Set by whoever shows the dialog; if it is null, confirm and cancel finish without
        /// closing anything.
        /// </summary>
        public Action? CloseAction { get; set; }
        #endregion

        #region Logger
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEditViewModel)));
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GPAPlanBillingEditViewModel()
        {
        }

        /// <summary>
        /// Constructor for dependency injection with navigation service and parent view model.
        /// </summary>
        /// <param name="navigationService">The navigation service</param>
        /// <param name="parentViewModel">The parent view model</param>
        public GPAPlanBillingEditViewModel(
            GPANavigationService? navigationService,
            GPABaseViewModel? parentViewModel)
        {
            _navigationService = navigationService;
            // The as cast gives null for any other parent type, which skips the whole prefill
            // block.
            ParentViewModel = parentViewModel as GPAMainPlanBillingViewModel;

            if (ParentViewModel != null)
            {
                // With no auth data or current account, the fields stay null and IsCanConfirm
                // stays false until the user types.
                if (ParentViewModel.AuthSharedDataModel != null &&
                    ParentViewModel.AuthSharedDataModel.CurrentAccount != null)
                {
                    // Personal accounts prefill from PersonalName, PersonalNumber, ContactAddress
                    // and ContactEmail; other accounts use CompanyName, TaxCode, InvoiceAddress
                    // and InvoiceEmail.
                    if (ParentViewModel.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                    {
                        AccountName = ParentViewModel.AuthSharedDataModel.CurrentAccount.PersonalName;
                        DocumentNumber = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.PersonalNumber;
                        Address = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.ContactAddress;
                        Email = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.ContactEmail;
                    }
                    else
                    {
                        AccountName = ParentViewModel.AuthSharedDataModel.CurrentAccount.CompanyName;
                        DocumentNumber = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.TaxCode;
                        Address = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.InvoiceAddress;
                        Email = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.InvoiceEmail;
                    }
                }

                // Taken even when no current account exists.
                PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
            }

            // Subscribes to a singleton event; Dispose detaches it so the singleton does not keep
            // a reference to this instance.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region Validation Methods
        /// <summary>
        /// Declared with new, so it only hides the base method: it runs when called through this
        /// type, but not through a base-type reference. Example: with Email not yet edited and
        /// ForceValidateAll false, GetErrors(nameof(Email)) returns an empty sequence; any other
        /// property name goes to the base implementation.
        /// </summary>
        public new IEnumerable GetErrors(string? propertyName)
        {
            // Only validate the property if it has been touched or we're forcing full validation
            if (propertyName == nameof(AccountName) && !_accountNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(DocumentNumber) && !_documentNumberTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            if (propertyName == nameof(Address) && !_addressTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            if (propertyName == nameof(Email) && !_emailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            // For touched properties or full validation, use the base implementation
            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Runs after the generated setter stores the value; marks the field as touched so
        /// GetErrors starts reporting it.
        /// </summary>
        partial void OnAccountNameChanged(string? value)
        {
            _accountNameTouched = true;
            OnPropertyChanged(nameof(AccountName));
            OnPropertyChanged(nameof(IsCanConfirm));
        }

        partial void OnDocumentNumberChanged(string? value)
        {
            _documentNumberTouched = true;
            OnPropertyChanged(nameof(DocumentNumber));
            OnPropertyChanged(nameof(IsCanConfirm));
        }

        partial void OnAddressChanged(string? value)
        {
            _addressTouched = true;
            OnPropertyChanged(nameof(Address));
            OnPropertyChanged(nameof(IsCanConfirm));
        }

        /// <summary>
        /// Also clears the email error, so a stale invalid-email message goes away as soon as the
        /// user edits the field.
        /// </summary>
        partial void OnEmailChanged(string? value)
        {
            _emailTouched = true;
            OnPropertyChanged(nameof(Email));
            OnPropertyChanged(nameof(IsCanConfirm));
            IsShowError = false;
            ErrorMessageEmail = string.Empty;
        }
        #endregion

        #region Commands
        [RelayCommand]
        public void EditBillingInfoConfirm()
        {
            try
            {
                // The format check happens only here; on failure the dialog stays open and nothing
                // is written back.
                if (!GPAHelper.ValidateEmail(Email))
                {
                    IsShowError = true;
                    // The localized text is looked up by key; OnLanguageChanged reloads the same
                    // key.
                    ErrorMessageEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"];
                    return;
                }
                else
                {
                    IsShowError = false;
                    ErrorMessageEmail = string.Empty;
                }

                // With no parent, auth data or account, nothing is written, but the method still
                // logs and closes.
                if (ParentViewModel != null && ParentViewModel.AuthSharedDataModel != null)
                {
                    if (ParentViewModel.AuthSharedDataModel.CurrentAccount != null)
                    {
                        // For personal accounts the address is written back to ContactAddress,
                        // the property it was prefilled from.
                        if (ParentViewModel.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                        {
                            // AccountName and DocumentNumber can be edited but are never written
                            // back; only address and email reach the account.
                            ParentViewModel.AuthSharedDataModel.CurrentAccount.ContactAddress = Address;
                            ParentViewModel.AuthSharedDataModel.CurrentAccount.ContactEmail = Email;
                        }
                        else
                        {
                            ParentViewModel.AuthSharedDataModel.CurrentAccount.InvoiceAddress = Address;
                            ParentViewModel.AuthSharedDataModel.CurrentAccount.InvoiceEmail = Email;
                        }
                    }
                }

                Logger.Info($"EDITED {AccountName}");

                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; if the failure happens before CloseAction
                // is invoked, the dialog is not closed.
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }
        #endregion

        #region Basic Method
        /// <summary>
        /// Close dialog and dispose resources
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Unsubscribing inside try with base.Dispose in finally means the base cleanup
                // runs even if detaching throws.
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                base.Dispose();
            }
        }

        #region Language Change

        /// <summary>
        /// Reloads the text on every language change, whether or not an error is shown; a failed
        /// lookup is ignored and keeps the old text.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                ErrorMessageEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"];
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion
    }
}
