/*
 * Backs a generic two-button confirmation dialog whose wording depends on a DialogAction, mostly
 * about cancelling or blocking an in-progress trusted SIC signing. The constructor stores the
 * action and loads localized text, and the text reloads on each language change. Confirm reports
 * CONFIRM, then for CONFIRM_CLOSE_SIGN_TRUSTED_SIC broadcasts a SWITCHED_ACCOUNT message through
 * the weak-reference messenger, and closes. Cancel reports CANCEL and closes. The host wires the
 * callbacks: OnCloseResult receives the choice and CloseAction closes the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.Bases;
using log4net;
using System;

using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Services;

namespace ValleVia.ViewModels.General
{
    public partial class GPAConfirmViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;

        #region Private Variables (ObservableProperty)
        [ObservableProperty]
        private string _title;
        [ObservableProperty]
        private string _subTitle;
        [ObservableProperty]
        private string _leftButtonContent;
        [ObservableProperty]
        private string _rightButtonContent;
        /// <summary>
        /// Nullable, but the constructor always assigns it before InitializeText runs.
        /// </summary>
        [ObservableProperty]
        private GPAGUIEnum.DialogAction? _dialogAction;
        #endregion

        #region Action Variables
        public Action? CloseAction { get; set; }
        public Action<GPAGUIEnum.DialogResultType>? OnCloseResult { get; set; }
        #endregion

        #region Constructor
        public GPAConfirmViewModel(GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction)
        {
            _navigationService = navigationService;
            DialogAction = dialogAction;
            InitializeText();


            // Re-runs InitializeText whenever the language changes, so the labels follow the
            // current language.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region Command
        [RelayCommand]
        public void Confirm()
        {
            try
            {
                // Reported before the message and the close, so the caller sees CONFIRM even if a
                // later step throws.
                OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);

                switch (DialogAction)
                {
                    // This is the only action whose confirmation sends a message; every other
                    // action just reports and closes.
                    case GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC:

                        // Send message to Exit App if Signing is successfully
                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT, this));

                        break;
                }

                // Inside the try block, so an exception thrown earlier is logged and this close is
                // skipped.
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            try
            {
                // CANCEL is reported before the dialog closes, in the same order as Confirm.
                OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CANCEL);
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAConfirmViewModel)));

        private void InitializeText()
        {
            try 
            {
                // Defaults come first and each case overrides them when it needs other labels.
                // CONFIRM_CLOSE_SIGN_TRUSTED_SIC keeps Confirm and Cancel unchanged.
                LeftButtonContent = GPALanguagesHelper.Instance.Text["Confirm"];
                RightButtonContent = GPALanguagesHelper.Instance.Text["Cancel"];

                // For an action with no case here, Title and SubTitle keep their earlier values,
                // which are null on first load.
                switch (DialogAction)
                {
                    case GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC:

                        Title = GPALanguagesHelper.Instance.Text["TrustedSICCloseSigningTitle"];
                        SubTitle = GPALanguagesHelper.Instance.Text["TrustedSICCloseSigningSubTitle"];

                        break;

                    // For example, this action shows a cancel-signing-and-continue label on the
                    // left and continue-signing on the right. The two buttons still run Confirm
                    // and Cancel as before.
                    case GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_APP_ACTION:

                        Title = GPALanguagesHelper.Instance.Text["TrustedSICConfirmCancelSignAppActionTitle"];
                        SubTitle = GPALanguagesHelper.Instance.Text["TrustedSICConfirmCancelSignAppActionSubTitle"];
                        LeftButtonContent = GPALanguagesHelper.Instance.Text["CancelSigningAndContinue"];
                        RightButtonContent = GPALanguagesHelper.Instance.Text["ContinueSigning"];

                        break;

                    case GPAGUIEnum.DialogAction.BLOCK_APP_ACTION_WHILE_SIGNING_TRUSTED_SIC:

                        Title = GPALanguagesHelper.Instance.Text["SigningInProcess"];
                        SubTitle = GPALanguagesHelper.Instance.Text["SigningBlockContent"];
                        LeftButtonContent = GPALanguagesHelper.Instance.Text["CloseWindows"];
                        RightButtonContent = GPALanguagesHelper.Instance.Text["Back"];

                        break;

                    // Shares its title key with the app-action and quit cases. Only the subtitle
                    // and left label set logout apart.
                    case GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_LOGOUT:

                        Title = GPALanguagesHelper.Instance.Text["TrustedSICConfirmCancelSignAppActionTitle"];
                        SubTitle = GPALanguagesHelper.Instance.Text["TrustedSICLogoutWhenSignTitle"];
                        LeftButtonContent = GPALanguagesHelper.Instance.Text["CancelSigningAndLogout"];
                        RightButtonContent = GPALanguagesHelper.Instance.Text["ContinueSigning"];

                        break;

                    case GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_QUIT:

                        Title = GPALanguagesHelper.Instance.Text["TrustedSICConfirmCancelSignAppActionTitle"];
                        SubTitle = GPALanguagesHelper.Instance.Text["QuitAppWhenSigningTitlle"];
                        LeftButtonContent = GPALanguagesHelper.Instance.Text["CancelSigningAndQuit"];
                        RightButtonContent = GPALanguagesHelper.Instance.Text["ContinueSigning"];

                        break;

                    case GPAGUIEnum.DialogAction.CANCEL_TRUSTED_SIC_AND_HIDE_TO_TRAY:

                        Title = GPALanguagesHelper.Instance.Text["CancelSigningAndHideApp"];
                        SubTitle = GPALanguagesHelper.Instance.Text["CancelSigningAndHideAppSubTitle"];
                        LeftButtonContent = GPALanguagesHelper.Instance.Text["CancelSigningAndHide"];
                        RightButtonContent = GPALanguagesHelper.Instance.Text["ContinueSigning"];

                        break;

                }
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, so properties set before the failure keep their
                // new values and the rest keep their old ones.
                Logger.Error(ex);
            }
        }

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
    }
}
