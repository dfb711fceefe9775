/*
 * Backs a dialog that edits a company account's enterprise and invoice details, and optionally
 * fills them from a tax-code lookup. The constructor copies values from the shared settings
 * model's current account into bindable properties. Each property's change hook marks that field
 * as touched, validates it and refreshes the flags that depend on it. GetErrors hides errors for
 * untouched fields until ForceValidateAll is set. Confirming writes the values back onto the same
 * current account object, sends a go-back message and closes the dialog through CloseAction, which
 * the owner must assign.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.TaxInfo;
using ValleVia.API.Response.Normal.TaxInfo;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Setting.Enterprise
{
    public partial class GPAEditEnterpriseOrInvoiceViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// The logger is named after this type without its namespace, so log lines carry only the
        /// short class name.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAEditEnterpriseOrInvoiceViewModel)));
        [ObservableProperty] private GPASettingSharedDataModel? _settingSharedDataModel;
        [ObservableProperty] private string? _companyName;
        /// <summary>
        /// Each touched flag is set by its property's change hook and is never cleared. GetErrors
        /// uses these flags to decide whether to report that field's errors.
        /// </summary>
        private bool _companyNameTouched;
        [ObservableProperty] private string? _taxCode;
        private bool _taxCodeTouched;
        [ObservableProperty] private string? _contactAddress;
        private bool _contactAddressTouched;
        [ObservableProperty] private string? _invoiceAddress;
        private bool _invoiceAddressTouched;
        [ObservableProperty] private string? _contactEmail;
        private bool _contactEmailTouched;
        [ObservableProperty] private string? _invoiceEmail;
        private bool _invoiceEmailTouched;
        [ObservableProperty] private string? _legalRepresentativeName;
        private bool _legalRepresentativeNameTouched;
        [ObservableProperty]
        private bool _isGettingInformation = false;

        public bool HasCompanyName => !string.IsNullOrWhiteSpace(CompanyName);
        public bool HasTaxCode => !string.IsNullOrWhiteSpace(TaxCode);
        public bool HasContactAddress => !string.IsNullOrWhiteSpace(ContactAddress);
        public bool HasInvoiceAddress => !string.IsNullOrWhiteSpace(InvoiceAddress);
        public bool HasContactEmail => !string.IsNullOrWhiteSpace(ContactEmail);
        /// <summary>
        /// The contact email is optional, so an empty value counts as valid. Only a non-blank value
        /// has to pass GPAHelper.ValidateEmail.
        /// </summary>
        public bool IsValidContactEmail => !HasContactEmail || GPAHelper.ValidateEmail(ContactEmail);
        public bool HasInvoiceEmail => !string.IsNullOrWhiteSpace(InvoiceEmail);
        /// <summary>
        /// Unlike the contact email, the invoice email must be present. A blank value makes this
        /// false, and so it also makes IsInformationReady false.
        /// </summary>
        public bool IsValidInvoiceEmail => HasInvoiceEmail && GPAHelper.ValidateEmail(InvoiceEmail);
        public bool HasLegalRepresentativeName => !string.IsNullOrWhiteSpace(LegalRepresentativeName);
        /// <summary>
        /// When true, GetErrors reports errors for every field, including ones the user has not
        /// edited.
        /// </summary>
        public bool ForceValidateAll { get; set; }
        public Action? CloseAction { get; set; }
        /// <summary>
        /// The contact address is not required here. While a lookup is running,
        /// IsGettingInformation makes this false even when every field is filled in.
        /// </summary>
        public bool IsInformationReady =>
            HasTaxCode &&
            !IsGettingInformation &&
            HasCompanyName &&
            HasInvoiceAddress && HasInvoiceEmail && IsValidInvoiceEmail && IsValidContactEmail && HasLegalRepresentativeName;

        public GPAEditEnterpriseOrInvoiceViewModel(GPANavigationService navigationService, GPASettingSharedDataModel settingSharedDataModel)
        {
            _navigationService = navigationService;
            SettingSharedDataModel = settingSharedDataModel;
            // The generated setters call the change hooks only when the value differs from the
            // current one. A field seeded with a non-null account value is therefore marked
            // touched and validated straight away. A field whose account value is null stays
            // untouched, so its error stays hidden.
            if (SettingSharedDataModel != null)
            {
                TaxCode = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.TaxCode;
                CompanyName = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.CompanyName;
                InvoiceAddress = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.InvoiceAddress;
                ContactAddress = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.ContactAddress;
                InvoiceEmail = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.InvoiceEmail;
                ContactEmail = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.ContactEmail;
                LegalRepresentativeName = SettingSharedDataModel.AuthSharedData?.CurrentAccount?.LegalRepresentativeName;

            }
            // These notifications are raised whether or not seeding ran, so the bound controls
            // read the current values once after construction.
            OnPropertyChanged(nameof(TaxCode));
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(ContactEmail));
            OnPropertyChanged(nameof(LegalRepresentativeName));
        }

        /// <summary>
        /// The method is declared with new rather than override, so this filtering applies when it
        /// is called through this type. For example, if CompanyName was never set and
        /// ForceValidateAll is false, the result is empty even though the base method may hold
        /// errors for that field.
        /// </summary>
        public new IEnumerable GetErrors(string? propertyName)
        {
            if (propertyName == nameof(CompanyName) && !_companyNameTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(TaxCode) && !_taxCodeTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(ContactAddress) && !_contactAddressTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(InvoiceAddress) && !_invoiceAddressTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(ContactEmail) && !_contactEmailTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(InvoiceEmail) && !_invoiceEmailTouched && !ForceValidateAll) return Enumerable.Empty<object>();
            if (propertyName == nameof(LegalRepresentativeName) && !_legalRepresentativeNameTouched && !ForceValidateAll) return Enumerable.Empty<object>();

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// The change hooks all follow the same order. They mark the field touched first, so its
        /// errors become visible, then validate it, and then notify the dependent flags so the view
        /// can re-evaluate IsInformationReady.
        /// </summary>
        partial void OnCompanyNameChanged(string? value)
        {
            _companyNameTouched = true;
            ValidateProperty(value, nameof(CompanyName));
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(HasCompanyName));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        partial void OnTaxCodeChanged(string? value)
        {
            _taxCodeTouched = true;
            ValidateProperty(value, nameof(TaxCode));
            OnPropertyChanged(nameof(HasTaxCode));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        partial void OnContactAddressChanged(string? value)
        {
            _contactAddressTouched = true;
            ValidateProperty(value, nameof(ContactAddress));
            OnPropertyChanged(nameof(ContactAddress));
            OnPropertyChanged(nameof(HasContactAddress));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        partial void OnInvoiceAddressChanged(string? value)
        {
            _invoiceAddressTouched = true;
            ValidateProperty(value, nameof(InvoiceAddress));
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(HasInvoiceAddress));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        /// <summary>
        /// ContactEmail has no Has flag to refresh. Its validity flag is refreshed instead, and
        /// IsInformationReady depends on that flag.
        /// </summary>
        partial void OnContactEmailChanged(string? value)
        {
            _contactEmailTouched = true;
            ValidateProperty(value, nameof(ContactEmail));
            OnPropertyChanged(nameof(ContactEmail));
            OnPropertyChanged(nameof(IsValidContactEmail));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        partial void OnInvoiceEmailChanged(string? value)
        {
            _invoiceEmailTouched = true;
            ValidateProperty(value, nameof(InvoiceEmail));
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(IsValidInvoiceEmail));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        partial void OnLegalRepresentativeNameChanged(string? value)
        {
            _legalRepresentativeNameTouched = true;
            ValidateProperty(value, nameof(LegalRepresentativeName));
            OnPropertyChanged(nameof(LegalRepresentativeName));
            OnPropertyChanged(nameof(HasLegalRepresentativeName));
            OnPropertyChanged(nameof(IsInformationReady));
        }

        [RelayCommand]
        public void EditEnterpriseInvoiceConfirm()
        {
            try
            {
                // Object binding
                if (SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } companyNameAccount) companyNameAccount.CompanyName = CompanyName;
                if (SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } taxCodeAccount) taxCodeAccount.TaxCode = TaxCode;
                if (SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } invoiceAddressAccount) invoiceAddressAccount.InvoiceAddress = InvoiceAddress;
                if (SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } invoiceEmailAccount) invoiceEmailAccount.InvoiceEmail = InvoiceEmail;
                // The contact address and the legal representative are overwritten only when
                // non-empty. Clearing one of them in the dialog keeps the stored value, while the
                // fields above are overwritten even with null.
                if (!string.IsNullOrEmpty(ContactAddress) && SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } contactAddressAccount) contactAddressAccount.ContactAddress = ContactAddress;
                if (!string.IsNullOrEmpty(LegalRepresentativeName) && SettingSharedDataModel?.AuthSharedData?.CurrentAccount is { } legalRepresentativeAccount) legalRepresentativeAccount.LegalRepresentativeName = LegalRepresentativeName;
                // Logging
                Logger.Debug("EDITED TAX CODE  " + TaxCode);
                // Hiển thị ghi chú toast
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserSuccess"], BalloonIcon.Info, 5000);
                // The shared model travels as the message payload. When it is null, a plain object
                // is sent so the payload is never null.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SettingSocialGoBack, SettingSharedDataModel ?? new object()));
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserFailed"], BalloonIcon.Error, 5000);
            }
            finally
            {
                // The dialog closes on both success and failure, so the user sees only the toast
                // when an error occurs.
                CloseAction?.Invoke();
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Concurrent executions are allowed, so repeated clicks can start overlapping lookups.
        /// Each lookup resets IsGettingInformation in its own finally block.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task GetInformation()
        {
            // Tạo MSG
            var msgGetTaxInfoFailed = GPALanguagesHelper.Instance.Text["LoadTaxInfoFailed"];
            try
            {
                this.IsGettingInformation = true;
                // A null tax code is sent as an empty string rather than skipping the call.
                GPATaxInfoDataResp respGetTaxInfo = await ValleVia.API.GPAAPIManagement.TaxInfo.Instance.GetTaxInfoAsync(this.TaxCode ?? string.Empty);
                if (respGetTaxInfo == null)
                {
                    Logger.Error("GET TAX INFO RESP IS NULL");
                    GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed, BalloonIcon.Error, 5000);
                    return;
                }
                // A failed response that reports an expired refresh token does not return here. It
                // falls through to the list checks below.
                if (!respGetTaxInfo.IsSuccess)
                {
                    if (!respGetTaxInfo.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed, BalloonIcon.Error, 5000);
                        return;
                    }
                }
                if (respGetTaxInfo.TaxInformations.Count == 0)
                {
                    Logger.Error("LIST DATA TAX INFO IS EMPTY");
                    GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed, BalloonIcon.Error, 5000);
                    return;
                }
                // The first record whose company tax code is non-empty and exactly equal,
                // case-sensitive, to the current TaxCode is used. A list that holds only other tax
                // codes ends in the not-found branch.
                GPATaxInfoDataObj? taxInfoData = respGetTaxInfo.TaxInformations.FirstOrDefault(t => !string.IsNullOrEmpty(t.CompanyInfo?.TaxCode) && string.Equals(t.CompanyInfo?.TaxCode, this.TaxCode));
                if (taxInfoData == null)
                {
                    Logger.Error("NOT FOUND " + this.TaxCode + " IN LiST TAX INFO DATA");
                    GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed, BalloonIcon.Error, 5000);
                    return;
                }
                // This 10-second wait keeps IsGettingInformation true, and so keeps
                // IsInformationReady false, before the results are applied.
                await Task.Delay(10000);
                // FORCE Initial
                this.CompanyName = taxInfoData?.CompanyInfo?.OfficialName;
                this.InvoiceAddress = taxInfoData?.CompanyInfo?.Address;
                this.InvoiceEmail = taxInfoData?.CompanyInfo?.Email;
                this.LegalRepresentativeName = taxInfoData?.LegalInfo?.FullName; // Người đại diện theo pháp luật

            }
            catch (Exception ex)
            {
                // Exceptions are only logged here. Unlike the early-return branches, no toast is
                // shown.
                Logger.Error("GET INFO COMPANY FAILED", ex);
            }
            finally
            {
                this.IsGettingInformation = false;
                // IsInformationReady is a computed property that is not notified automatically
                // when IsGettingInformation changes, so it is raised here explicitly.
                this.OnPropertyChanged(nameof(this.IsInformationReady));
            }
        }
        public override void Dispose()
        {
            try
            {
            }
            catch (Exception ex)
            {
                this.Logger.Error("DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                // The try block is empty, so the only work is the base class disposal in the
                // finally block.
                base.Dispose();
            }
        }
    }
}
