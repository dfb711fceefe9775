/*
 * Collects a 12-character citizen ID number in a dialog and, on submit, opens the next step of
 * either sign-up or SSO profile completion, chosen by the MessageType given at construction. Each
 * change to IdCardNumber raises change notifications for HasIdCardNumber and
 * IdCardNumberErrorText, so the hints and submit state follow the input. Submit closes this dialog
 * and shows the shared loading overlay. It then builds a GPAGeneralDialog hosting a
 * GPAMainDigalogViewModel and navigates it to either the confirm-info step or, after a server
 * check of the ID, the share-data setting step. The button and title texts come from the language
 * helper and are read again on each LanguageChanged event until Dispose unsubscribes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Response.Normal.Keycloak;
using ValleVia.Configurations.OAuth;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs.Setting.Personal;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;
using static ValleVia.ViewModels.General.GPALoadingViewModel;

namespace ValleVia.ViewModels.Dialogs.Auth.Signup
{
    /// <summary>
    /// Handles read citizen ID card
    /// </summary>
    public partial class GPASignupReadCardViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Get the logger for the current class.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASignupReadCardViewModel)));

        /// <summary>
        /// Services
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Citizen ID card length
        /// </summary>
        public const int ID_NUMBER_LEN = 12;

        /// <summary>
        /// Citizen ID observable property
        /// </summary>
        [ObservableProperty]
        private string _idCardNumber;

        /// <summary>
        /// Citizen ID observable dependency property
        /// </summary>
        public bool HasIdCardNumber => !string.IsNullOrWhiteSpace(IdCardNumber) && IdCardNumber.Length == ID_NUMBER_LEN;

        /// <summary>
        /// Close action
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Message type observable property
        /// </summary>
        private MessageType _messageType;

        /// <summary>
        /// Reading card flag
        /// </summary>
        [ObservableProperty]
        private bool _isReadingCard = false;

        /// <summary>
        ///  Submit button text
        /// </summary>
        [ObservableProperty]
        private string? _textSubmit;

        /// <summary>
        /// Button title text
        /// </summary>
        [ObservableProperty]
        private string? _textTitile;

        /// <summary>
        /// ID number error hint
        /// </summary>
        public string IdCardNumberErrorText
        {
            // Returns null when there is nothing to show, so a blank field displays no hint.
            // Otherwise the checks run in order and the first failure wins: "12A" gets the
            // non-digit text before its length is looked at, "12345" gets the length text, and
            // twelve digits get null.
            get
            {
                if (string.IsNullOrWhiteSpace(IdCardNumber))
                    return null;

                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
                if (!IdCardNumber.All(char.IsDigit))
                    return GPALanguagesHelper.Instance.Text["CitizenIDWithoutNumberLetter"];

                if (IdCardNumber.Length != ID_NUMBER_LEN)
                    return GPALanguagesHelper.Instance.Text["CitizenIDHintLength"];

                return null;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="messageType">Message type</param>
        public GPASignupReadCardViewModel(GPANavigationService navigationService, MessageType messageType)
        {
            // May be null, in which case Submit returns at once without doing anything.
            _navigationService = navigationService;
            // Kept for the whole lifetime: it picks both the text set in InitializeText and the
            // branch taken in Submit.
            _messageType = messageType;

            // Must run after _messageType is set, because the texts depend on it; message types
            // other than the two handled leave TextSubmit and TextTitile null.
            InitializeText(_messageType);
            // LanguageChanged belongs to a singleton, so this subscription keeps the view model
            // reachable until Dispose removes it.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Cancel command action
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        public async Task Cancel()
        {
            // The loading overlay is closed and the window re-enabled first, then CloseAction
            // closes the dialog; with no CloseAction set, only the first two steps take effect.
            await GPAHelper.CloseLoadingAsync();
            GPAHelper.EnableWindow();
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Submit command action
        /// </summary>
        /// <returns></returns>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task Submit()
        {
            // The try also covers the early return below, so the finally still resets
            // IsReadingCard on that path.
            try
            {
                // With AllowConcurrentExecutions the command stays runnable while an earlier run
                // is awaiting. Because IdCardNumber is cleared just below, a second press finds
                // HasIdCardNumber false and stops here.
                if (_navigationService == null || !HasIdCardNumber)
                    return;

                // The entry dialog is closed before any work begins; the next step opens later in
                // a new modal host dialog.
                CloseAction?.Invoke();
                IsReadingCard = true;
                // The value is copied before the field is cleared, and from here on only enteredId
                // is used, for the server check and the account model.
                string enteredId = IdCardNumber;
                IdCardNumber = string.Empty;

                GPALoadingViewModel.ShowOverlay();
                await Task.Delay(2000);

                // Each submit builds a new host dialog owned by the application's main window; the
                // switch below sets its title and the page it starts on.
                var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, DialogAction.NONE);
                var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = Application.Current.MainWindow
                };

                // Only SIGN_UP_READ_CARD and LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER open a dialog;
                // for any other message type the host built above is never shown.
                switch (_messageType)
                {
                    // Confirm info page
                    case MessageType.SIGN_UP_READ_CARD:

                        // Waits one more second, so about three seconds pass in total before the
                        // overlay closes on this path.
                        await Task.Delay(1000);
                        GPALoadingViewModel.SharedLoading?.SafeClose();

                        generalDialog.TextBlockTitle.Text = "Sign up";
                        // The card information comes from CreateRandom and reaches the
                        // confirm-info step through the shared model.
                        GPAAuthSharedDataModel authSharedDataModel = new GPAAuthSharedDataModel
                        {
                            ReadCardInformation = GPAHelper.GPAReadCardInformationGenerator.CreateRandom()
                        };
                        // CloseAction lets the confirm-info view model close the host dialog it is
                        // shown in.
                        GPASignupConfirmInfoViewModel confirmInfoReadCardVM = new GPASignupConfirmInfoViewModel(_navigationService, authSharedDataModel)
                        {
                            CloseAction = () => generalDialog.Close(),
                        };

                        mainDialogVM.NavigateToDialog(confirmInfoReadCardVM);
                        // ShowDialog blocks until the host dialog closes, so IsReadingCard stays
                        // true until the user leaves this flow.
                        generalDialog.ShowDialog();

                        Logger.Debug($"READ CARD HAS BEEN FILLED IN SIMULATED " + IdCardNumber);
                        break;

                    // Complete profile page
                    case MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER:

                        generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                        // Asks the server whether enteredId may be used. The overlay is closed
                        // right after the reply arrives, and if the call throws, the catch below
                        // closes it instead.
                        GPAKeycloakCheckCitizenPidDataResp checkCitizenId = await GPAOAuth2ReceiverV2.Instance.CheckVneidCitizenPidAsync(new GPAKeycloakCheckUserObj { CitizenPid = enteredId });
                        GPALoadingViewModel.SharedLoading?.SafeClose();

                        // A null response and IsSuccess false both show a generic system error;
                        // the return still passes through finally.
                        if (checkCitizenId == null || !checkCitizenId.IsSuccess)
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                            return;
                        }

                        // A successful reply with Allowed false rejects the ID and reports it with
                        // the CitizenIDExisted text.
                        if (checkCitizenId.Allowed == false)
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["CitizenIDExisted"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                            return;
                        }

                        // Only PersonalNumber is filled on the new account model, and it carries
                        // the entered ID to the share-data setting step.
                        var authSharedDataModelSsoAddIdCardNumber = new GPAAuthSharedDataModel
                        {
                            CurrentAccount = new GPAAccountInfoModel{ PersonalNumber = enteredId },
                        };
                        GPAAuthenShareDataSettingViewModel authShareDataVM = new GPAAuthenShareDataSettingViewModel(_navigationService, authSharedDataModelSsoAddIdCardNumber, MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER)
                        {
                            CloseAction = () => generalDialog.Close()
                        };

                        mainDialogVM.NavigateToDialog(authShareDataVM);
                        // Blocks until the share-data setting dialog closes.
                        generalDialog.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the server call or from building a dialog, is
                // logged, the overlay is closed and a generic error hint is shown, so nothing
                // propagates out of the command.
                Logger.Error($"{ex}");
                GPALoadingViewModel.SharedLoading?.SafeClose();
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
            }
            finally
            {
                // Reset on every exit path, including the early returns.
                IsReadingCard = false;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Detaches the handler added in the constructor; a failure here is only logged, so
                // base.Dispose still runs.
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

        /// <summary>
        /// Initialize texts by message type
        /// </summary>
        /// <param name="msgType">Message type</param>
        private void InitializeText(MessageType msgType)
        {
            try
            {
                // Each handled case sets both the submit text and the title from the current
                // language table.
                switch (msgType)
                {
                    case MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER:
                        TextSubmit = GPALanguagesHelper.Instance.Text["Confirm"];
                        TextTitile = GPALanguagesHelper.Instance.Text["TitleCompleteProfile"];
                        break;
                    case MessageType.SIGN_UP_READ_CARD:
                        TextSubmit = GPALanguagesHelper.Instance.Text["ReadCard"];
                        TextTitile = GPALanguagesHelper.Instance.Text["TitleInertIDCard"];
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and any text already set keeps its value.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// When language raise event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Reads the texts again so that a language switch while the dialog is open updates
                // its labels.
                InitializeText(_messageType);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// On ID Card number modified
        /// </summary>
        /// <param name="value">New value</param>
        partial void OnIdCardNumberChanged(string value)
        {
            // Called by the generated IdCardNumber setter. HasIdCardNumber and
            // IdCardNumberErrorText are computed properties, so without these notifications their
            // bindings would keep stale values.
            OnPropertyChanged(nameof(HasIdCardNumber));
            OnPropertyChanged(nameof(IdCardNumberErrorText));
        }
    }
}
