/*
 * Builds the certificate main screen and routes its navigation pane between the details, history
 * and gateway web views. The constructor prepares the shared models, works out whether the account
 * is pay-as-you-sign to pick which balance and day values and tooltips to show, subscribes to
 * notification and language events, and takes over the single pipe server. Each relay command
 * swaps CurrentScreenCert, marks the active pane item and leaves full-screen mode. The Navigate
 * and Guarded variants first await CanExecuteApplicationActionAsync, stop only on BLOCKED, and
 * otherwise run the matching unguarded command. Logout goes through the same guard, then either a
 * confirmation dialog or a direct logout.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Logout;
using ValleVia.ViewModels.Controls.TrustedSIC;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<Services.GPAMessageViewModelService>, GPAITrustedSICGuardContext
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Static, so it is shared by every instance: it holds whichever certificate screen last
        /// took the pipe server's MessageReceived event, letting a newer screen detach the older
        /// one's handler and messenger registrations.
        /// </summary>
        private static GPAMainCertViewModel? _pipeScreen;

        /// <summary>
        /// Field defaults are set before the try block, so they exist even when later setup throws.
        /// The catch block only logs, so a partly set up view model can still be returned, and the
        /// finally block always ensures AppModelBase.Notifications exists.
        /// </summary>
        public GPAMainCertViewModel(Services.GPANavigationService navigationService, 
            GPACertSharedDataModel sharedDataModel,
            Models.Controls.Auth.GPAAuthSharedDataModel authSharedDataModel, 
            GPABaseViewModel parentViewModel)
        {
            Logger = LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainCertViewModel)));

            _settingSharedDataModel = new GPASettingSharedDataModel();
            _planBillingSharedDataModel = new Models.Controls.PlanBilling.GPAPlanBillingSharedDataModel();
            _planBillingSharedDataV2Model = new Models.Controls.PlanBilling.GPAPlanBillingSharedDataV2Model();
            _isPaneOpen = false;
            _symbolIconNotifications = "Alert24";
            _isActiveNaviItemCert = true;
            _getwayUrl = string.Empty;
            // Both semaphores start with a count of 1 and a maximum of 1, so each lets at most one
            // holder in at a time.
            _trustedSICCancelLock = new SemaphoreSlim(1, 1);
            _trustedSICRequestLock = new SemaphoreSlim(1, 1);
            _trustedSICTimeoutService = Services.GPATrustedSICSessionTimeoutService.Instance;
            _isVisibilityNaviItemTrustedSIC = true;
            _trustedSICUrl = string.Empty;

            // The starting item is the certificate item, matching the details screen that
            // DetailsCertificateCommand builds further down.
            _lastActiveNaviItem = NavigationViewAction.CERTIFICATE;

            try
            {
                ParentViewModel = parentViewModel;
                IsActive = true;

                _navigationService = navigationService;
                SharedDataModel = sharedDataModel;

                // A missing TrustedSIC shared model is created here, but an existing one is kept
                // as it is.
                if (SharedDataModel is not null && SharedDataModel.TrustedSICShareDataModel is null)
                {
                    SharedDataModel.TrustedSICShareDataModel = new Models.Controls.TrustedSIC.GPATrustedSICSharedDataModel();
                }

                // This instance is registered with the global guard service as its TrustedSIC
                // context only after the TrustedSIC shared model is known to exist.
                Services.GPAApplicationActionGuardService.Instance.RegisterTrustedSICContext(this);

                AppModelBase.WindowTitle = "Certificates";

                AuthSharedDataModel = authSharedDataModel;

                if (GPAMainViewModel.SharedSystemtray != null)
                {
                    GPAMainViewModel.SharedSystemtray.AuthSharedDataModel = AuthSharedDataModel;
                }

                if (GPAMainViewModel.SharedSystemtray != null)
                {
                    GPAMainViewModel.SharedSystemtray.IsShowLogout = true;
                }

                Models.Auth.GPAAccountInfoModel account = AuthSharedDataModel?.CurrentAccount;

                UserRoleLevel? role = account?.UserRoleLevel;
                EnterpriseUserType? type = account?.EnterpriseUserType;

                // PERSONAL_PAY_AS_YOU_SIGN counts whatever the enterprise type is.
                // ENTERPRISE_PAY_AS_YOU_SIGN counts only with OWNER, USER or ADMIN, so an
                // enterprise account with any other type is false. A null account makes both role
                // and type null, which is also false.
                bool isPayAsSign =
                    role == UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN ||
                    (role == UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN &&
                        (type == EnterpriseUserType.OWNER ||
                         type == EnterpriseUserType.USER ||
                         type == EnterpriseUserType.ADMIN));

                // _isPaneOpen was set to false above, so both flags start false here whatever the
                // plan is; they can only be true while the pane is open.
                IsShowRemainingBalance = IsPaneOpen && isPayAsSign;
                IsShowRemainingDay = IsPaneOpen && !isPayAsSign;

                // A null shared model shows a balance of 0.
                TooltipPlanOnlyBalance = $"{Services.GPALanguageService.Instance.GetValue("Balance")} " +
                        $"{Helpers.GPAHelper.FormatCommaNumbers(SharedDataModel?.BalanceLeft ?? 0)} " +
                        $"{Helpers.GPALanguagesHelper.Instance.Text["VND"]}";

                if (isPayAsSign)
                {
                    IsShowRemainingDayValueWithPane = false;

                    if (SharedDataModel is not null)
                    {
                        // The stored signature count is overwritten with a value derived from the
                        // balance through CalculateSigRound. This happens before the tooltip below
                        // is built, so the tooltip shows the derived count.
                        SharedDataModel.SignaturesLeft = Helpers.GPAHelper.CalculateSigRound(SharedDataModel.BalanceLeft, 3000);
                    }

                    // This tooltip formats the balance with N0 instead of FormatCommaNumbers. With
                    // a null shared model, the interpolated values render as empty text.
                    TooltipPlanAndSignatures = $"{Services.GPALanguageService.Instance.GetValue("Balance")} " +
                                  $"{SharedDataModel?.BalanceLeft:N0} " +
                                  $"{Helpers.GPALanguagesHelper.Instance.Text["VND"]}" + "\n" +
                                  $"{Services.GPALanguageService.Instance.GetValue("RemainingSgnatures")} " +
                                  $"{SharedDataModel?.SignaturesLeft}";
                }
                else
                {
                    // On time-based plans the day value is shown beside the icon only while the
                    // pane is closed.
                    IsShowRemainingDayValueWithPane = !IsPaneOpen;

                    TooltipPlanAndSignatures = $"{Services.GPALanguageService.Instance.GetValue("RemainingDays")} " +
                            $"{SharedDataModel?.DaysRemaining}" + "\n" +
                            $"{Services.GPALanguageService.Instance.GetValue("RemainingSgnatures")} " +
                            $"{SharedDataModel?.SignaturesLeft}";
                }

                AppModelBase.IsSwapRoleButtonVisible = true;

                // The details screen is built synchronously as the first content, before the texts
                // are initialised.
                DetailsCertificateCommand.Execute(null);

                InitializeText();

                // These handlers are attached to singleton services, so the singletons keep a
                // reference to this instance.
                Services.GPANotificationsService.Instance.Notifications.CollectionChanged += OnNotificationsCollectionChanged;
                Services.GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

                if (App.SinglePipeServer != null)
                {
                    App.SinglePipeServer.MessageReceived -= PipeServer_MessageReceived;
                }

                if (App.SinglePipeServer != null)
                {
                    // The newest certificate screen (a sign-in again without sign-out too) takes
                    // the pipe and the messages over from the previous one.
                    if (_pipeScreen != null)
                    {
                        App.SinglePipeServer.MessageReceived -= _pipeScreen.PipeServer_MessageReceived;
                        WeakReferenceMessenger.Default.UnregisterAll(_pipeScreen);
                    }
                    // The new screen becomes the pipe owner, and only its handler is attached
                    // below.
                    _pipeScreen = this;
                    App.SinglePipeServer.MessageReceived += PipeServer_MessageReceived;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // Runs even when the setup above threw, so bindings to Notifications always find a
                // collection.
                if (AppModelBase.Notifications == null)
                {
                    AppModelBase.Notifications = new ObservableCollection<Models.Generals.GPANotificationModel>();
                }
            }
        }

        #endregion

        #region METHODS

        #region RELAY COMMAND

        [RelayCommand]
        private void DetailsCertificate()
        {
            // The four counters are captured and written back with any null replaced by 0, so each
            // property is reassigned its own current value.
            int? oldSignatures = SharedDataModel?.SignaturesLeft;
            int? oldDays = SharedDataModel?.DaysRemaining;
            long? oldSigns = SharedDataModel?.PayAsSignSignaturesLeft;
            long? oldBalance = SharedDataModel?.BalanceLeft;

            if (SharedDataModel != null)
            {
                SharedDataModel.SignaturesLeft = oldSignatures ?? 0;
                SharedDataModel.DaysRemaining = oldDays ?? 0;
                SharedDataModel.PayAsSignSignaturesLeft = oldSigns ?? 0;
                SharedDataModel.BalanceLeft = oldBalance ?? 0;
            }

            // The filter is applied first so that the selection below is the first certificate
            // that passes it. The selection is null when nothing passes.
            SharedDataModel?.ApplyFilter();

            if (_navigationService != null && SharedDataModel != null)
            {
                SharedDataModel.SelectedCertificate = SharedDataModel?.FilteredCertificates.FirstOrDefault();

                // A new details view model is built on every call, with this instance passed as
                // its parent.
                CurrentScreenCert = new GPADetailsCertViewModel(_navigationService, SharedDataModel, this);

                SetActiveNavigationItem(NavigationViewAction.CERTIFICATE);

                // Leaving full-screen mode hides any overlay that was open when the screen
                // changed.
                FullScreenViewModel = null;
                IsShowingFullScreen = false;
            }
        }


        /// <summary>
        /// Any guard result other than BLOCKED goes on to the details screen. Exceptions from the
        /// guard are logged and not rethrown.
        /// </summary>
        [RelayCommand]
        private async Task NavigateCertificate()
        {
            try
            {
                ApplicationGuardResult guardResult = await CanExecuteApplicationActionAsync(ApplicationAction.NAVIGATE);

                if (guardResult == ApplicationGuardResult.BLOCKED)
                {
                    return;
                }

                DetailsCertificateCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Opens the history view model with its default content and marks HISTORY as active.
        /// </summary>
        [RelayCommand]
        private void HistorySigningCertificate()
        {
            if (_navigationService != null && SharedDataModel != null)
            {
                CurrentScreenCert = new GPAMainHistoryCertViewModel(_navigationService, SharedDataModel);

                SetActiveNavigationItem(NavigationViewAction.HISTORY);

                FullScreenViewModel = null;
                IsShowingFullScreen = false;
            }
        }

        [RelayCommand]
        private async Task NavigateHistorySigning()
        {
            try
            {
                ApplicationGuardResult guardResult = await CanExecuteApplicationActionAsync(ApplicationAction.NAVIGATE);

                if (guardResult == ApplicationGuardResult.BLOCKED)
                {
                    return;
                }

                HistorySigningCertificateCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Uses the same history view model type but runs its CertificateHistoryCommand after
        /// assigning it as the current screen. Both history entries mark the same HISTORY pane
        /// item.
        /// </summary>
        [RelayCommand]
        private void CertificateHistory()
        {
            if (_navigationService != null && SharedDataModel != null)
            {
                GPAMainHistoryCertViewModel certHistoryVM = new GPAMainHistoryCertViewModel(_navigationService, SharedDataModel);

                CurrentScreenCert = certHistoryVM;

                certHistoryVM.CertificateHistoryCommand.Execute(null);

                SetActiveNavigationItem(NavigationViewAction.HISTORY);

                FullScreenViewModel = null;
                IsShowingFullScreen = false;
            }
        }

        [RelayCommand]
        private async Task NavigateHistoryCert()
        {
            try
            {
                ApplicationGuardResult guardResult = await CanExecuteApplicationActionAsync(ApplicationAction.NAVIGATE);

                if (guardResult == ApplicationGuardResult.BLOCKED)
                {
                    return;
                }

                CertificateHistoryCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Shows the loading indicator only when the navigation service and shared model exist.
        /// Otherwise the call does nothing.
        /// </summary>
        [RelayCommand]
        private async Task Getway(object param)
        {
            try
            {
                if (_navigationService != null && SharedDataModel != null)
                {
                    await GPAHelper.ShowLoadingAsync();

                    // The parameter must be an object array: the first entry is the URL and the
                    // second is the request-by-socket flag. A null URL keeps the stored page, as the
                    // pane's gateway item passes, and a null flag converts to false.
                    object[] values = (object[])param;

                    // Examples: {null, "True"} keeps the stored URL and sets the flag to true, and
                    // {url, null} uses that url with the flag false. A flag string that is not a
                    // boolean text throws FormatException, and a parameter that is not an array of
                    // at least two entries throws. Either case is caught and logged below.
                    string urlParam = values[0]?.ToString() ?? GetwayUrl;
                    GetwayUrl = urlParam;

                    bool isReqBySocket = Convert.ToBoolean(values[1]?.ToString());

                    SharedDataModel.IsReqGetwaySignBySocket = isReqBySocket;

                    // The gateway web view model is created once and then reused, so later calls
                    // keep its state and only update the URL.
                    if (_getwayWebviewVM is null)
                    {
                        _getwayWebviewVM = new GPAGetwayWebviewViewModel(_navigationService, SharedDataModel, urlParam);
                    }
                    // The view's Loaded opens a socket request's page; a view already shown is not
                    // loaded again, so its page is opened here.
                    else if (isReqBySocket && CurrentScreenCert == _getwayWebviewVM)
                    {
                        Services.GPAWebView2Service.Instance.Navigate(Services.GPAWebView2Service.Instance.WebViewGetWay, urlParam);
                    }

                    // The URL is set on the reused view model as well, so its bound address
                    // matches the request even when it was not recreated.
                    _getwayWebviewVM.WebUrl = urlParam;

                    CurrentScreenCert = _getwayWebviewVM;

                    FullScreenViewModel = null;
                    IsShowingFullScreen = false;

                    // The pane's gateway item stays while the portal signing is open, so it can be
                    // shown again from another item.
                    IsVisibilityNaviItemGetway = true;
                    SetActiveNavigationItem(NavigationViewAction.GETWAY);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The loading indicator shown above is closed on the error path.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Passes its parameter unchanged to GetwayCommand, so it needs the same two-entry array.
        /// </summary>
        [RelayCommand]
        private async Task GuardedGetway(object obj)
        {
            try
            {
                ApplicationGuardResult guardResult = await CanExecuteApplicationActionAsync(ApplicationAction.NAVIGATE);

                if (guardResult == ApplicationGuardResult.BLOCKED)
                {
                    return;
                }

                GetwayCommand.Execute(obj);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes one debug line with the TrustedSIC state, the guard state and both signing flags,
        /// labelled with the caller's source text.
        /// </summary>
        private void LogTrustedSICGuardState(string source)
        {
            Logger.Debug(
                $"[{source}] " +
                $"TRUSTED SIC STATE=[{SharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState}] " +
                $"GUARD STATE=[{ApplicationGuardState}] " +
                $"ACTIVE=[{HasActiveTrustedSICSigning}] " +
                $"CAN CANCEL=[{CanCancelTrustedSICSigning}]"
            );
        }

        /// <summary>
        /// The pane toggles only when WindowWidthChanged is above 1000. For example, 1200 flips it,
        /// while 1000 or 900 always closes it.
        /// </summary>
        [RelayCommand]
        private void TogglePane()
        {
            if (AppModelBase.WindowWidthChanged > 1000)
            {
                IsPaneOpen = !IsPaneOpen;
            }
            else
            {
                IsPaneOpen = false;
            }

            // The previously active pane item is reselected whatever the pane state. Closing the
            // pane also leaves full-screen mode.
            RestoreLastActiveNavigationItem();

            if (!IsPaneOpen)
            {
                FullScreenViewModel = null;
                IsShowingFullScreen = false;
            }
        }

        [RelayCommand]
        private void ConfirmLogout()
        {
            try
            {
                // CloseAction runs before the null checks, so it runs even when no dialog follows.
                CloseAction?.Invoke();

                if (_navigationService is null || AuthSharedDataModel is null) return;

                GPADialogActionCertSharedDataModel dialogModel = new GPADialogActionCertSharedDataModel();
                dialogModel.DialogTitle = "GoPaperless Agent";

                GPAMainDigalogViewModel dialogVM = new GPAMainDigalogViewModel(dialogModel, _navigationService, DialogAction.NONE);
                dialogVM.DialogModelBase.WindowTitle = dialogModel.DialogTitle;

                // The dialog is owned by the application's main window, and ShowDialog below
                // blocks until the logout view closes it through CloseAction.
                GPAGeneralDialog dialog = new GPAGeneralDialog(Helpers.GPAHelper.GetDialogStackService())
                {
                    DataContext = dialogVM,
                    Owner = System.Windows.Application.Current.MainWindow
                };

                // Starts at NONE, so closing the dialog without the logout view reporting a result
                // takes the default branch and restores the navigation like a cancel.
                DialogResultType? _dialogResult = DialogResultType.NONE;

                GPAMainLogoutViewModel confirmVM = new GPAMainLogoutViewModel(_navigationService, AuthSharedDataModel)
                {
                    CloseAction = () => dialog.Close(),
                    OnCloseResult = result => _dialogResult = result
                };

                dialogVM.NavigateToDialog(confirmVM);

                dialog.ShowDialog();

                switch (_dialogResult)
                {
                    case DialogResultType.CANCEL:
                        RestoreLastActiveNavigationItem();
                        break;
                    case DialogResultType.CONFIRM:
                        // Only a confirmed logout clears the active navigation state instead of
                        // restoring it.
                        ClearActiveNavigationState();
                        break;
                    default:
                        RestoreLastActiveNavigationItem();
                        break;
                }

                Logger.Debug("GO CONFIRM LOGOUT...");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        /// <summary>
        /// The null checks come before the guard, so nothing is asked or shown without the services
        /// that logout needs.
        /// </summary>
        [RelayCommand]
        private async Task GuardedLogout()
        {
            try
            {
                if (_navigationService is null || AuthSharedDataModel is null)
                {
                    return;
                }

                ApplicationGuardResult guardResult = await CanExecuteApplicationActionAsync(ApplicationAction.LOGOUT);

                switch (guardResult)
                {
                    case ApplicationGuardResult.BLOCKED:
                        return;

                    case ApplicationGuardResult.ALLOWED:
                        ConfirmLogoutCommand.Execute(null);
                        break;

                    // After the guard has cancelled a TrustedSIC signing, logout runs directly
                    // with no confirmation form.
                    case ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC:
                        GPAMainLogoutViewModel logoutVM = new GPAMainLogoutViewModel(_navigationService, AuthSharedDataModel);

                        bool isLogoutSuccess = await logoutVM.ExecuteLogoutWithoutFormAsync();

                        if (!isLogoutSuccess)
                        {
                            // When the direct logout fails, the TrustedSIC command is awaited with
                            // a one-entry array holding null, then the last pane item is restored.
                            await TrustedSICCommand.ExecuteAsync(new object[1]);
                            RestoreLastActiveNavigationItem();
                        }
                        break;

                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #endregion
    }
}
