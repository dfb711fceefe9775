/*
 * Collects an email address. When the address passes GPAHelper.ValidateEmail, it closes its own
 * dialog and opens a modal general dialog hosting GPAVerifyOTPViewModel for that address. The
 * message type given at construction picks the dialog title and is passed on to the verify step.
 * Editing Email refreshes the two computed properties and clears any shown error. The
 * parameterless constructor leaves the navigation service null, so SendOTP then validates but
 * opens nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using ValleVia.Helpers;
using System.Windows;
using ValleVia.Views.Dialogs;

namespace ValleVia.ViewModels.Dialogs.Auth;

public partial class GPASendOTPViewModel : GPABaseDialogViewModel
{
    #region LOGGING INSTANCE
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASendOTPViewModel)));
    #endregion

    #region GPANAVIGATION SERVICE
    private readonly GPANavigationService _navigationService;
    #endregion

    #region DEPENDENCY PROPERTIES

    [ObservableProperty]
    private GPAAuthSharedDataModel _authSharedDataModel;

    [ObservableProperty]
    private bool _isShowError;

    [ObservableProperty]
    private string _errorMessage;

    [ObservableProperty]
    private string _email;
    #endregion

    /// <summary>
    /// Fixed at construction; it selects the verify dialog's title and is forwarded to
    /// GPAVerifyOTPViewModel.
    /// </summary>
    private GPAMVVMEnum.MessageType _messageType;

    /// <summary>
    /// These are computed from Email and have no backing field, so OnEmailChanged raises their
    /// change notifications. IsCanSendOTP only checks for non-empty text; the full check happens in
    /// SendOTP.
    /// </summary>
    public bool IsValidEmail => GPAHelper.ValidateEmail(Email);
    public bool IsCanSendOTP => !string.IsNullOrEmpty(Email);

    #region ACTIONS
    public Action? CloseAction { get; set; }
    #endregion

    #region CONTRUCTORS
    public GPASendOTPViewModel()
    {
    }

    public GPASendOTPViewModel(
        GPANavigationService navigationService,
        GPAMVVMEnum.MessageType messageType
    )
    {
        _navigationService = navigationService;
        _messageType = messageType;
    }

    public GPASendOTPViewModel(
        GPANavigationService navigationService,
        GPAMVVMEnum.MessageType messageType,
        GPAAuthSharedDataModel authSharedDataModel
    )
    {
        _navigationService = navigationService;
        _messageType = messageType;
        // Assigned through the field, so no property-changed notification is raised during
        // construction.
        _authSharedDataModel = authSharedDataModel;
    }
    #endregion

    partial void OnEmailChanged(string value)
    {
        OnPropertyChanged(nameof(IsValidEmail));
        OnPropertyChanged(nameof(IsCanSendOTP));
        // Any edit hides an earlier Invalid Email message until the next send attempt.
        IsShowError = false;
        ErrorMessage = string.Empty;
    }

    #region ICOMMANDS

    [RelayCommand]
    public async Task Cancel()
    {
        CloseAction?.Invoke();
        await GPAHelper.CloseLoadingAsync();
    }

    [RelayCommand]
    public void SendOTP()
    {
        try
        {
            // Text that ValidateEmail rejects sets the error flag and message and stops here,
            // leaving this dialog open.
            if (!GPAHelper.ValidateEmail(Email))
            {
                IsShowError = true;
                ErrorMessage = "Invalid Email";
                return;
            }

            IsShowError = false;
            ErrorMessage = string.Empty;


            #region SHOW DIALOG VERIFY 
            if (_navigationService == null)
                return;

            // Closes this dialog first so the verify dialog takes its place.
            CloseAction?.Invoke();

            // The address is copied before Email is cleared, because clearing it runs
            // OnEmailChanged and the verify model needs the original value.
            string email = Email;

            Email = string.Empty;

            GPAMainDigalogViewModel gPAMainDigalogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);

            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = gPAMainDigalogViewModel,
                Owner = Application.Current.MainWindow,
            };

            switch (_messageType)
            {
                case GPAMVVMEnum.MessageType.EMAIL_OTP_LOGIN_VNEID:
                    generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                    break;
                case GPAMVVMEnum.MessageType.EMAIL_OTP_SIGN_UP:
                    generalDialog.TextBlockTitle.Text = "Sign up";
                    break;
                default:
                    generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                    break;
            }

            // The verify model closes the general dialog through its own CloseAction.
            GPAVerifyOTPViewModel gpaVerifyOTPViewModel = new GPAVerifyOTPViewModel(_navigationService, _messageType, email)
            {
                CloseAction = () => generalDialog.Close()
            };

            gPAMainDigalogViewModel.NavigateToDialog(gpaVerifyOTPViewModel);

            // ShowDialog is modal, so SendOTP returns only after the verify dialog has closed.
            generalDialog?.ShowDialog();
            #endregion
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    #endregion

    /// <summary>
    /// The try block is empty; the only work done is base.Dispose in the finally block.
    /// </summary>
    public override void Dispose()
    {
        try
        {
        }
        catch (Exception ex)
        {
            Logger.Error("DISPOSE FAILED CAUSE", ex);
            return;
        }
        finally
        {
            base.Dispose();
        }
    }
}
