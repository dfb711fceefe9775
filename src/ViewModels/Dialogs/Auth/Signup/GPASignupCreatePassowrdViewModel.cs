/*
 * Drives the create-password step of sign-up. Editing Password or ConfirmPassword clears any shown
 * error and raises change notifications for the computed IsValidPassword and IsCanContinue flags.
 * ContinueCreatePwd runs the rule checks from ValidatePasswordDetails, then a match check. Only
 * when both pass does it close this dialog, clear both fields, show a tray notice and open a new
 * modal dialog at the email OTP sign-up step. IsHintError marks rule failures and IsShowError
 * marks a mismatch; both share ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.Views.Dialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Auth.Signup;

public partial class GPASignupCreatePassowrdViewModel : GPABaseDialogViewModel
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASignupCreatePassowrdViewModel)));
    private readonly GPANavigationService? _navigationService;
    [ObservableProperty] private bool _isShowError;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isHintError;

    [ObservableProperty] private string? _password;
    /// <summary>
    /// Raises IsValidPassword and IsCanContinue by hand because they are computed from Password and
    /// have no backing field of their own to notify.
    /// </summary>
    partial void OnPasswordChanged(string? value)
    {
        OnPropertyChanged(nameof(IsValidPassword));
        OnPropertyChanged(nameof(IsCanContinue));
        IsShowError = false;
        ErrorMessage = string.Empty;
    }

    [ObservableProperty] private string? _confirmPassword;
    /// <summary>
    /// Only IsCanContinue depends on the confirmation, so IsValidPassword is not raised here.
    /// Unlike OnPasswordChanged, this handler also clears IsHintError.
    /// </summary>
    partial void OnConfirmPasswordChanged(string? value)
    {
        
        OnPropertyChanged(nameof(IsCanContinue));
        IsShowError = false;
        IsHintError = false;
        ErrorMessage = string.Empty;
    }
    
    /// <summary>
    /// A length gate for enabling Continue: both fields must be non-blank and at least 8
    /// characters. For example, 'abcdefgh' and 'x' gives false. Character classes and equality are
    /// checked later in ContinueCreatePwd.
    /// </summary>
    public bool IsCanContinue => !string.IsNullOrWhiteSpace(Password) 
                                 && !string.IsNullOrWhiteSpace(ConfirmPassword) 
                                 && Password.Length >= 8 
                                 && ConfirmPassword.Length >= 8;
    
    /// <summary>
    /// True when ValidatePasswordDetails reports no issue; a null Password is checked as empty and
    /// so fails the length rule.
    /// </summary>
    public bool IsValidPassword => !ValidatePasswordDetails(Password ?? string.Empty).Any();

    public Action? CloseAction { get; set; }
    
    public GPASignupCreatePassowrdViewModel() : base()
    {
        
    }
    
    public GPASignupCreatePassowrdViewModel(GPANavigationService? navigationService) : base()
    {
        _navigationService = navigationService;
    }
    
    [RelayCommand]
    public void Cancel()
    {
        CloseAction?.Invoke();
    }

    [RelayCommand]
    public void ContinueCreatePwdBak()
    {
        try
        {
            // No validation runs here; with a navigation service present it goes straight to
            // closing this dialog and opening the OTP step.
            if (_navigationService is null) return;
            CloseAction?.Invoke();
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            GPAHelper.ShowHintSystemtray("Account created successful", BalloonIcon.Info, 5000);
            
            var mainDialog = new GPAMainDigalogViewModel(_navigationService, Enums.GPAGUIEnum.DialogAction.NONE);
            var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialog,
                Owner = System.Windows.Application.Current.MainWindow
            };
            generalDialog.TextBlockTitle.Text = "Sign up";
            var model = new GPAAuthSharedDataModel
            {
                ReadCardInformation = GPAHelper.GPAReadCardInformationGenerator.CreateRandom()
            };
            var sendOtpVM = new GPASendOTPViewModel(_navigationService, Enums.GPAMVVMEnum.MessageType.EMAIL_OTP_SIGN_UP)
            {
                CloseAction = () => generalDialog.Close()
            };
            mainDialog.NavigateToDialog(sendOtpVM);
            generalDialog.ShowDialog();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
    [RelayCommand]
    public void ContinueCreatePwd()
    {
        try
        {
            // A null Password is validated as empty, which gives the single length message.
            var passwordIssues = ValidatePasswordDetails(Password ?? string.Empty);
            if (passwordIssues.Any())
            {
                IsHintError = true;
                IsShowError = false;
                // Each issue goes on its own line. For example, 'abcdefgh' yields three lines:
                // uppercase, digits and special characters.
                ErrorMessage = string.Join(Environment.NewLine, passwordIssues);
                return;
            }
            
            // The comparison is ordinal, so 'Passw0rd!' and 'passw0rd!' do not match; a null
            // ConfirmPassword compares as empty.
            var passwordAndConfirmPasswordNotMatch = !string.Equals(Password ?? string.Empty,
                ConfirmPassword ?? string.Empty,
                StringComparison.Ordinal);
            if (passwordAndConfirmPasswordNotMatch)
            {
                IsShowError = true;
                IsHintError = false;
                ErrorMessage = "Password and Confirm Password do not match";
                return;
            }
            
            IsShowError = false;
            IsHintError = false;
            ErrorMessage = string.Empty;
            // Validation has passed here, but without a navigation service the method stops with
            // the dialog still open and the fields kept.
            if (_navigationService is null) return;
            CloseAction?.Invoke();
            // Clearing the fields fires the change handlers, which reset the error flags again and
            // recompute IsCanContinue.
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            GPAHelper.ShowHintSystemtray("Account created. You can login with your Citizen ID", BalloonIcon.Info, 5000);
            var mainDialog = new GPAMainDigalogViewModel(_navigationService, Enums.GPAGUIEnum.DialogAction.NONE);
            var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialog,
                Owner = System.Windows.Application.Current.MainWindow
            };
            generalDialog.TextBlockTitle.Text = "Sign up";
            var model = new GPAAuthSharedDataModel
            {
                ReadCardInformation = GPAHelper.GPAReadCardInformationGenerator.CreateRandom()
            };
            var sendOtpVM = new GPASendOTPViewModel(_navigationService, Enums.GPAMVVMEnum.MessageType.EMAIL_OTP_SIGN_UP)
            {
                CloseAction = () => generalDialog.Close()
            };
            mainDialog.NavigateToDialog(sendOtpVM);
            // ShowDialog blocks this command until the OTP dialog is closed, for example through
            // the OTP view model's CloseAction.
            generalDialog.ShowDialog();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    private bool ValidatePassword(string password)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(password)) return false;
            // Applies the same rules as ValidatePasswordDetails, reduced to one bool: at least 8
            // characters plus an uppercase letter, a lowercase letter, a digit and a
            // non-alphanumeric character. Any exception is logged and treated as invalid.
            return password.Length >= 8
                   && password.Any(char.IsUpper)
                   && password.Any(char.IsLower)
                   && password.Any(char.IsDigit)
                   && password.Any(ch => !char.IsLetterOrDigit(ch));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return false;
        }
    }

    private List<string> ValidatePasswordDetails(string password)
    {
        var issues = new List<string>();

        // The length rule short-circuits: a short or blank password returns only this message, so
        // the character-class rules are listed only for passwords of 8 or more characters. For
        // example, 'Ab1!' gives one issue.
        if (string.IsNullOrWhiteSpace(password) || password.Length < 8)
        {
            issues.Add("Password must be at least 8 characters");
            return issues;
        }

        if (!password.Any(char.IsUpper)) issues.Add("Missing uppercase letters (A-Z)");
        if (!password.Any(char.IsLower)) issues.Add("Missing lowercase letters (a-z)");
        if (!password.Any(char.IsDigit)) issues.Add("Missing digits (0-9)");
        // Any character that is not a letter or digit counts, including spaces and punctuation.
        if (!password.Any(ch => !char.IsLetterOrDigit(ch))) issues.Add("Missing special characters (e.g. !@#$%)");

        return issues;
    }
    
    public override void Dispose()
    {
        try
        {
            
        }
        catch (Exception e)
        {
            Logger.Error("DISPOSE FAILED CAUSE", e);
        }
        finally
        {
            // Running base.Dispose in finally means the base cleanup happens even if the try block
            // throws.
            base.Dispose();
        }
    }
}
