/*
 * Backs a dialog for editing billing details (account name, document number, address and email).
 * The constructor prefills the four fields from the parent's current account, taking personal or
 * company fields depending on its role. GetErrors hides validation errors for a field until it has
 * changed or ForceValidateAll is set. Confirming checks the email, writes only address and email
 * back to the shared account object, and closes through CloseAction. A language-change
 * subscription keeps the email error text current until Dispose removes it.
 */
#region

using System;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.Main;
using log4net;

#endregion

namespace ValleVia.ViewModels.Dialogs.PlanBillingV2;

public partial class GPAPlanBillinglEditV2ViewModel : GPABaseDialogViewModel
{
    public bool IsValidAccountName => !string.IsNullOrEmpty(AccountName);


    public bool IsValidDocumentNumber => !string.IsNullOrEmpty(DocumentNumber);
    public bool IsValidAddress => !string.IsNullOrEmpty(Address);
    public bool IsValidEmail => !string.IsNullOrEmpty(Email);

    /// <summary>
    /// Recomputed on each read; for example AccountName "A", DocumentNumber "1", Address "X" and
    /// Email "" gives false because the email is empty.
    /// </summary>
    public bool IsCanConfirm => IsValidAccountName &&
                                IsValidDocumentNumber &&
                                IsValidAddress &&
                                IsValidEmail;

    /// <summary>
    /// Set it to true to show errors on fields the user has not edited yet.
    /// </summary>
    public bool ForceValidateAll { get; set; } = false;

    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillinglEditV2ViewModel)));
    public System.Action? CloseAction { get; set; }
    private readonly GPANavigationService _navigationService;

    [ObservableProperty] private GPAPlanBillingSharedDataV2Model _planBillingSharedV2DataModel;
    [ObservableProperty] private GPAPlanPricingMainV2ViewModel _parentViewModel;

    [ObservableProperty] private bool _isShowError;
    [ObservableProperty] private string _errorMessageEmail;

    [ObservableProperty] private string _accountName;
    private bool _accountNameTouched;

    [ObservableProperty] private string _documentNumber;
    private bool _documentNumberTouched;

    [ObservableProperty] private string _address;
    private bool _addressTouched;

    [ObservableProperty] private string _email;
    private bool _emailTouched;


    public GPAPlanBillinglEditV2ViewModel()
    {
    }

    public GPAPlanBillinglEditV2ViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel)
    {
        _navigationService = navigationService;
        // The `as` cast yields null for any other parent type; then nothing is prefilled and
        // PlanBillingSharedV2DataModel stays unset.
        ParentViewModel = parentViewModel as GPAPlanPricingMainV2ViewModel;
        if (ParentViewModel != null)
        {
            if (ParentViewModel.AuthSharedDataModel != null && ParentViewModel.AuthSharedDataModel.CurrentAccount != null)
            {
                // Assigning through the generated properties runs the On...Changed hooks, so any
                // field that receives a non-null value here is already marked touched.
                if (ParentViewModel.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                {
                    AccountName = ParentViewModel.AuthSharedDataModel.CurrentAccount.PersonalName;
                    DocumentNumber = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.PersonalNumber;
                    Address = ParentViewModel.AuthSharedDataModel?.CurrentAccount?.CurrentAddress;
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


            PlanBillingSharedV2DataModel = ParentViewModel.PlanBillingSharedDataV2Model;
        }
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Each field returns no errors until its touched flag or ForceValidateAll is true; otherwise
    /// the result comes from the base class.
    /// </summary>
    public System.Collections.IEnumerable GetErrors(string? propertyName)
    {
        if (propertyName == nameof(AccountName) && !_accountNameTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(DocumentNumber) && !_documentNumberTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(Address) && !_addressTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(Email) && !_emailTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        return base.GetErrors(propertyName);
    }

    [RelayCommand]
    public void EditBillingInfoConfirm()
    {
        try
        {
            // Only the email format is checked here; empty fields are expected to be blocked
            // through IsCanConfirm.
            if (!GPAHelper.ValidateEmail(Email))
            {
                IsShowError = true;
                ErrorMessageEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"]!;
                return;
            }
            IsShowError = false;
            ErrorMessageEmail = string.Empty;

            // AccountName and DocumentNumber are not copied back, so only address and email edits
            // reach the account. They go to the personal or invoice fields, matching how the
            // constructor prefilled them.
            if (ParentViewModel != null && ParentViewModel.AuthSharedDataModel != null)
            {
                if (ParentViewModel.AuthSharedDataModel.CurrentAccount != null)
                {
                    if (ParentViewModel.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                    {
                        ParentViewModel.AuthSharedDataModel.CurrentAccount.CurrentAddress = Address;
                        ParentViewModel.AuthSharedDataModel.CurrentAccount.ContactEmail = Email;
                    }
                    else
                    {
                        ParentViewModel.AuthSharedDataModel.CurrentAccount.InvoiceAddress = Address;
                        ParentViewModel.AuthSharedDataModel.CurrentAccount.InvoiceEmail = Email;
                    }
                }
            }

            Logger.Debug($"EDITED PLAN INFORMATION [{AccountName}]");
            // The dialog closes only on this success path; an invalid email or an exception leaves
            // it open.
            CloseAction?.Invoke();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// Closes without writing anything back, so the account keeps its previous values.
    /// </summary>
    [RelayCommand]
    public void Cancel()
    {
        CloseAction?.Invoke();
    }


    public override void Dispose()
    {
        try
        {
            // Unsubscribes from the singleton service so it stops calling into this instance once
            // the dialog is gone.
            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
        }
        catch (Exception e)
        {
            Logger.Error("DISPOSE FAILED CAUSE", e);
        }
        finally
        {
            // Runs in finally, so base cleanup happens even if unsubscribing throws.
            base.Dispose();
        }
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        try
        {
            // Sets the text whether or not an error is showing; IsShowError alone decides whether
            // it is visible.
            ErrorMessageEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"]!;
        }
        catch (Exception exception)
        {
        }
    }

    partial void OnAccountNameChanged(string value)
    {
        _accountNameTouched = true;
        OnPropertyChanged(nameof(AccountName));
        // IsCanConfirm is computed and raises no notification of its own, so each field change
        // raises it here to refresh the confirm button.
        OnPropertyChanged(nameof(IsCanConfirm));
    }
    
    partial void OnDocumentNumberChanged(string value)
    {
        _documentNumberTouched = true;
        OnPropertyChanged(nameof(DocumentNumber));
        OnPropertyChanged(nameof(IsCanConfirm));
    }
    
    partial void OnAddressChanged(string value)
    {
        _addressTouched = true;
        OnPropertyChanged(nameof(Address));
        OnPropertyChanged(nameof(IsCanConfirm));
    }   
    
    partial void OnEmailChanged(string value)
    {
        _emailTouched = true;
        OnPropertyChanged(nameof(Email));
        OnPropertyChanged(nameof(IsCanConfirm));
        
        // Editing the email hides any earlier invalid-email message until the next confirm attempt
        // checks it again.
        IsShowError = false;
        ErrorMessageEmail = string.Empty;
    }
}
