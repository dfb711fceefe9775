/*
 * Backs the Trusted SIC signing-info screen and drives its next step through the parent
 * certificate view model, which is reached by casting ParentVM to GPAMainCertViewModel. Continue
 * builds an authorize request from the credential id, hash and algorithm OID in
 * SharedDataModel.TrustedSICShareDataModel. It moves that shared model to WEBVIEW_AUTHORIZE and
 * hands the returned view URL to the parent's TrustedSIC command. Close and CloseBak both show the
 * same modal confirmation first and act only on CONFIRM. Close asks the parent to cancel signing,
 * while CloseBak switches the state to WEBVIEW_MANAGEMENT itself and sends SIGN_REJECTED back over
 * the pipe.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.TrustedSIC;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.PipeServer.Handle.VCSP;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using log4net;

namespace ValleVia.ViewModels.Controls.TrustedSIC
{
    public partial class GPATrustedSICSignInfoViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// The logger is named after the class name with its namespace removed.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICSignInfoViewModel)));

        /// <summary>
        /// Exposes the shared cache instance so the view can bind to it.
        /// </summary>
        public GPAExternalApplicationCacheHelper ExternalApplications => GPAExternalApplicationCacheHelper.Instance;

        [ObservableProperty]
        private GPANavigationService? _navigationService = null;

        [ObservableProperty]
        private GPACertSharedDataModel _sharedDataModel = new GPACertSharedDataModel();

        [ObservableProperty]
        private object? _parentVM = null;

        /// <summary>
        /// All three collaborators are kept, and parentVM decides whether the commands do anything,
        /// since each of them checks for GPAMainCertViewModel.
        /// </summary>
        public GPATrustedSICSignInfoViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel, object parentVM)
        {
            NavigationService = navigationService;
            SharedDataModel = sharedDataModel;
            ParentVM = parentVM;
            // Activating the view model lets it receive GPAMessageViewModelService messages
            // through Receive.
            IsActive = true;
        }

        /// <summary>
        /// Exposed as CloseBakCommand: confirms with the user, then returns the parent to
        /// management state and reports the rejection to the pipe client that asked for the
        /// signature.
        /// </summary>
        [RelayCommand]
        private async Task CloseBak()
        {
            try
            {
                if(NavigationService != null)
                {
                    // 商务舱：加入提示，这个user交换的过程中删除的插入的IC卡并且再次插入，导致使用的KEY发生了变化（User交换情况下）
                    GPADialogActionCertSharedDataModel sharedContext = new()
                    {
                        DialogTitle = "GoPaperless Agent"
                    };
                    // The outer dialog view model starts with action NONE and only hosts the
                    // confirmation view model navigated into it below.
                    GPAMainDigalogViewModel mainDialogVM = new(sharedContext, NavigationService, GPAGUIEnum.DialogAction.NONE);
                    mainDialogVM.DialogModelBase.WindowTitle = sharedContext.DialogTitle;

                    // The dialog is owned by the main window and kept topmost, so the confirmation
                    // appears above the application.
                    GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow,
                        Topmost = true
                    };

                    // Starts as NONE, so closing the window without choosing counts as not
                    // confirmed.
                    GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                    // CloseAction lets the confirmation close the window, and OnCloseResult copies
                    // the user's choice into the local checked after ShowDialog returns.
                    GPAConfirmViewModel confirmVM = new(NavigationService, GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC)
                    {
                        CloseAction = () => { generalDialog.Close(); },
                        OnCloseResult = (GPAGUIEnum.DialogResultType r) => { dialogResultType = r; }
                    };

                    mainDialogVM.NavigateToDialog(confirmVM);
                    // ShowDialog blocks until CloseAction closes the window, so dialogResultType
                    // already holds the choice on the next line.
                    generalDialog.ShowDialog();

                    if (dialogResultType == GPAGUIEnum.DialogResultType.CONFIRM)
                    {
                        // 取消签名
                        if (ParentVM is GPAMainCertViewModel certViewModel)
                        {
                            // The state is set before the command runs, so the command executes
                            // with WEBVIEW_MANAGEMENT already in place.
                            SharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT;

                            // Runs the parent's command with an array holding one null element,
                            // without awaiting it.
                            certViewModel.TrustedSICCommand.Execute(new object[1]);


                            GPATrustedSICSharedDataModel? sharedDataModel = SharedDataModel?.TrustedSICShareDataModel;
                            // A missing shared model or client id falls back to Guid.Empty. The
                            // rejection carries the request id and an empty message.
                            await VcspKspResponseSender.SendErrorAsync((sharedDataModel?.PipeClientId) ?? Guid.Empty, sharedDataModel?.RequestId, VcspKspErrorCode.SIGN_REJECTED, "");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no error here.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Exposed as CloseCommand: after the same confirmation it cancels signing through the
        /// parent with reason USER_CANCEL.
        /// </summary>
        [RelayCommand]
        private async Task Close()
        {
            try
            {
                if (NavigationService != null)
                {
                    // 商务舱：加入提示，这个user交换的过程中删除的插入的IC卡并且再次插入，导致使用的KEY发生了变化（User交换情况下）
                    GPADialogActionCertSharedDataModel sharedContext = new()
                    {
                        DialogTitle = "GoPaperless Agent"
                    };
                    GPAMainDigalogViewModel mainDialogVM = new(sharedContext, NavigationService, GPAGUIEnum.DialogAction.NONE);
                    mainDialogVM.DialogModelBase.WindowTitle = sharedContext.DialogTitle;

                    GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow,
                        Topmost = true
                    };

                    GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                    GPAConfirmViewModel confirmVM = new(NavigationService, GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC)
                    {
                        CloseAction = () => { generalDialog.Close(); },
                        OnCloseResult = (GPAGUIEnum.DialogResultType r) => { dialogResultType = r; }
                    };

                    mainDialogVM.NavigateToDialog(confirmVM);
                    generalDialog.ShowDialog();

                    if (dialogResultType == GPAGUIEnum.DialogResultType.CONFIRM)
                    {
                        // 取消签名
                        if (ParentVM is GPAMainCertViewModel certViewModel)
                        {
                            bool isCanceled = await certViewModel.CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason.USER_CANCEL);
                            // The parent command is rerun only if the cancel reports success;
                            // otherwise the screen stays as it is.
                            if (isCanceled)
                            {
                                // Awaited here, so any exception from the command reaches the
                                // catch below.
                                await certViewModel.TrustedSICCommand.ExecuteAsync(new object[1]);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Exposed as ContinueCommand: requests the authorization view URL for exactly one
        /// signature and opens it through the parent.
        /// </summary>
        [RelayCommand]
        private async Task Continue()
        {
            try
            {
                // The loading indicator is closed in finally, so it goes away on success, on
                // failure and when ParentVM is not a GPAMainCertViewModel.
                await GPAHelper.ShowLoadingAsync();

                if (ParentVM is GPAMainCertViewModel certViewModel)
                {
                    // NumSignatures is the string "1" and Hashes has a single entry, so both
                    // describe one document hash. The ! only silences the nullability warning and
                    // does not stop a null hash from being sent.
                    GPATrustedSICAuthorizeDataResp? respTrustedSICAuthorize = await API.GPAAPIManagement.TrustedSIC.Instance.CreateAuthorizeUrlAysnc(new GPATrustedSICAuthorizeDataReq()
                    {
                        CredentialId = SharedDataModel?.TrustedSICShareDataModel?.CredentialId,
                        NumSignatures = (1).ToString(),
                        DocumentDigests = new GPATrustedSICDocDigestsDataObj()
                        {
                            Hashes = new List<string>(1) { SharedDataModel?.TrustedSICShareDataModel?.HashDataToBeSign! },
                            HashAlgorithmOID = SharedDataModel?.TrustedSICShareDataModel?.HashAlorithmOID
                        }
                    }, true);

                    // A null response throws here, which the catch turns into a log entry and a
                    // tray hint.
                    ArgumentNullException.ThrowIfNull(respTrustedSICAuthorize, nameof(respTrustedSICAuthorize));
                    if (!respTrustedSICAuthorize.IsSuccess)
                    {
                        // Both branches abort. Only the logged message differs when the refresh
                        // token has expired.
                        if (!respTrustedSICAuthorize.IsExpiredRefreshToken)
                        {
                            throw new Exception($"TrustedSICAuthorize Failed");
                        }
                        else
                        {
                            throw new Exception($"TrustedSICAuthorize Failed Expired Refresh Token");
                        }
                    }

                    // A successful response without a view URL is still treated as a failure.
                    if (string.IsNullOrEmpty(respTrustedSICAuthorize.ViewUrl))
                    {
                        throw new Exception($"TRUSTED SIC VIEW URL IS NULL");
                    }

                    SharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_AUTHORIZE;
                    // The command receives the URL and the string "True" as its two array
                    // elements.
                    certViewModel.TrustedSICCommand.Execute(new object[] { respTrustedSICAuthorize.ViewUrl, bool.TrueString });
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure in the request or the checks shows the tray error hint, with 5000
                // passed to it.
                GPAHelper.ShowHintErrorBaseSystemtray(5000);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Called for each GPAMessageViewModelService message delivered while the view model is
        /// active.
        /// </summary>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            var messageType = messageViewModelService.MessageType;
        }
    }
}
