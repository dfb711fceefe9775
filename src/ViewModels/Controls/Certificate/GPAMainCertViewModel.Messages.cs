/*
 * Handles every message this view model receives from the default weak-reference messenger,
 * switching on the message type. Billing and account messages update the shared auth, plan-billing
 * and shared data models, then recompute which remaining-balance or remaining-days indicators and
 * tooltips are shown. Gov socket messages drive gateway signing. An initial request for a single
 * file is hashed, uploaded and polled until the gateway reports it uploaded, then a signing
 * workflow is created and its page is opened through the guarded gateway command; status, cancel
 * and finish messages refresh or hide that page. Logout messages unregister the instance from the
 * action guard service and from the messenger, and exceptions that escape any case are logged and
 * rebroadcast as GOV_SIGN_ERROR.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.Getway;
using ValleVia.API.Request.Normal.Getway;
using ValleVia.API.Response.Normal.Getway;
using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Windows;
using ValleVia.WebSocket.Payload.Request.Gov;
using ValleVia.WebSocket.Server;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using System.Windows;
using static ValleVia.Enums.GPAAuthEnum;
using ButtonType = System.Windows.MessageBoxButton;
using MsgBoxImage = System.Windows.MessageBoxImage;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>, GPAITrustedSICGuardContext
    {
        /// <summary>
        /// Runs as async void, so the sender's Send call returns at the first await. The rest of a
        /// case, such as the one-second notification pause or the gateway upload and polling,
        /// continues afterwards, and a later message can start before an earlier one finishes.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                var messageType = messageViewModelService.MessageType;
                switch (messageType)
                {
                    case GPAMVVMEnum.MessageType.CREATE_COMPANY:
                        {
                            // A payload of any other type, null included, ends the case without
                            // changing anything.
                            if (messageViewModelService.Payload is not GPAPlanBillingSharedDataModel sharedDataModel)
                            {
                                break;
                            }

                            if (sharedDataModel is not null)
                            {
                                if (sharedDataModel.PlanInfo is not null)
                                {
                                    if (SharedDataModel is not null)
                                    {
                                        // Only the calculated signature count is copied from the
                                        // payload. Nothing changes when the payload's PlanInfo or
                                        // this instance's SharedDataModel is null.
                                        SharedDataModel.PayAsSignSignaturesLeft = sharedDataModel.PlanInfo.SignaturesCalculated;
                                    }
                                }
                            }

                            break;
                        }

                    case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                        {
                            // Any other payload type skips the whole case, so neither the current
                            // account nor the indicators or tooltips change.
                            if (messageViewModelService.Payload is GPAAccountInfoModel accountInfoModel)
                            {
                                if (AuthSharedDataModel is not null)
                                {
                                    // The switched account replaces the current one before the
                                    // indicator logic runs, so later readers of
                                    // AuthSharedDataModel see the new account.
                                    AuthSharedDataModel.CurrentAccount = accountInfoModel;
                                }

                                var userRoleLevel = accountInfoModel?.UserRoleLevel;
                                var enterpriseUserType = accountInfoModel?.EnterpriseUserType;

                                // Defaults to false, so an account with no UserRoleLevel gets the
                                // remaining-days layout and leaves the plan package untouched.
                                var isOnlyBalance = false;
                                if (userRoleLevel != null)
                                {
                                    if (PlanBillingSharedDataModel is not null)
                                    {
                                        if (PlanBillingSharedDataModel.PlanInfo is not null)
                                        {
                                            // The plan package is kept equal to the account's role
                                            // level. It is written only when both the plan-billing
                                            // model and its PlanInfo exist.
                                            PlanBillingSharedDataModel.PlanInfo.PlanPackage = userRoleLevel.Value;
                                        }
                                    }

                                    // Balance-only applies to PERSONAL_PAY_AS_YOU_SIGN, or to
                                    // ENTERPRISE_PAY_AS_YOU_SIGN with an OWNER, USER or ADMIN
                                    // enterprise type. For example, ENTERPRISE_PAY_AS_YOU_SIGN
                                    // with a null enterprise type gives false.
                                    isOnlyBalance = userRoleLevel == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN ||
                                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.OWNER) ||
                                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.USER) ||
                                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.ADMIN);
                                }

                                // With the pane closed, IsShowRemainingDay is false whatever the
                                // plan. With the pane open it is true only for plans that are not
                                // balance-only.
                                IsShowRemainingBalance = isOnlyBalance;
                                IsShowRemainingDay = IsPaneOpen && !isOnlyBalance;

                                // A missing balance is shown as 0 here. The combined tooltip below
                                // formats the nullable balance with N0 instead, so a missing
                                // balance there prints as an empty value.
                                TooltipPlanOnlyBalance = $"{GPALanguageService.Instance.GetValue("Balance")} {GPAHelper.FormatCommaNumbers(SharedDataModel?.BalanceLeft ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";

                                if (isOnlyBalance)
                                {
                                    // This call is made only on the account-switch path; the
                                    // payment path below sets the same indicators without it.
                                    CalculatorAmountAndSigPayAsSign(true);

                                    // Balance-only plans never show the days value beside the
                                    // pane.
                                    IsShowRemainingDayValueWithPane = false;
                                    TooltipPlanAndSignatures = $"{GPALanguageService.Instance.GetValue("Balance")} {SharedDataModel?.BalanceLeft:N0} {GPALanguagesHelper.Instance.Text["VND"]}\n{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
                                }
                                else
                                {
                                    // For day-based plans the days value beside the pane is shown
                                    // only while the pane is closed. Open pane gives false, closed
                                    // pane gives true.
                                    IsShowRemainingDayValueWithPane = !IsPaneOpen;
                                    TooltipPlanAndSignatures = $"{GPALanguageService.Instance.GetValue("RemainingDays")} {SharedDataModel?.DaysRemaining}\n{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
                                }
                            }

                            break;
                        }

                    case GPAMVVMEnum.MessageType.PLAN_BILLING_PAID_GO_TO_DASHBOARD:
                        {
                            // Navigates to the certificate details first, then opens the pane.
                            DetailsCertificateCommand.Execute(null);
                            IsPaneOpen = true;
                            break;
                        }

                    case GPAMVVMEnum.MessageType.ACCEPT_ENTERPIRSE_INVITATION:
                        {
                            // This message is accepted but changes nothing in this view model.
                            break;
                        }

                    case GPAMVVMEnum.MessageType.PLAN_BILLING_PAID:
                    case GPAMVVMEnum.MessageType.PLAN_BILLING_TOP_UP_PAID:
                    case GPAMVVMEnum.MessageType.PERSONAL_PLAN_BILLING_PAYMENT_COMPLETED:
                    case GPAMVVMEnum.MessageType.ENTERPRISE_PLAN_BILLING_PAYMENT_COMPLETED:
                        {
                            // The four payment-completed messages share this handling. A payload
                            // of another type skips to the property-changed notification below.
                            if (messageViewModelService.Payload is GPAPlanBillingSharedDataModel sharedDataModel)
                            {
                                // The new role level comes from the paid invoice's selected plan.
                                // If any link in that chain is null, the account's role level is
                                // set to null below, and isOnlyBalance then comes out false.
                                var userRoleLevel = sharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanPackage;
                                if (AuthSharedDataModel is not null)
                                {
                                    if (AuthSharedDataModel.CurrentAccount is not null)
                                    {
                                        AuthSharedDataModel.CurrentAccount.UserRoleLevel = userRoleLevel;
                                    }
                                }

                                if (PlanBillingSharedDataModel is not null)
                                {
                                    // The whole PlanInfo is replaced with the selected plan, which
                                    // may itself be null. When it is null, the following PlanInfo
                                    // updates are skipped.
                                    PlanBillingSharedDataModel.PlanInfo = sharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo;
                                }

                                if (PlanBillingSharedDataModel is not null)
                                {
                                    if (PlanBillingSharedDataModel.PlanInfo is not null)
                                    {
                                        // The billing cycle field receives the selected plan's
                                        // TotalAmount.
                                        PlanBillingSharedDataModel.PlanInfo.PlanBillingCycle = sharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                                    }
                                }

                                var planType = PlanBillingSharedDataModel?.PlanInfo?.PlanType;
                                if (planType != null)
                                {
                                    // Display plan types are turned into their plain counterparts:
                                    // MONTHLY_DISPLAY becomes MONTHLY and ANNUALLY_DISPLAY becomes
                                    // ANNUALLY. Any other plan type is left as it is.
                                    switch (planType)
                                    {
                                        case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                                            {
                                                if (PlanBillingSharedDataModel is not null)
                                                {
                                                    if (PlanBillingSharedDataModel.PlanInfo is not null)
                                                    {
                                                        PlanBillingSharedDataModel.PlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY;
                                                    }
                                                }

                                                break;
                                            }

                                        case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                                            {
                                                if (PlanBillingSharedDataModel is not null)
                                                {
                                                    if (PlanBillingSharedDataModel.PlanInfo is not null)
                                                    {
                                                        PlanBillingSharedDataModel.PlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY;
                                                    }
                                                }

                                                break;
                                            }
                                    }
                                }

                                if (SharedDataModel is not null)
                                {
                                    // The signature count is read from the invoice's PlanInfo, not
                                    // from SelectedPlanInfo, which was used above.
                                    SharedDataModel.PayAsSignSignaturesLeft = sharedDataModel?.InvoicePaidInfoModel?.PlanInfo?.SignaturesCalculated;
                                }

                                // The enterprise type is taken from the current account, because
                                // the payment payload carries only the plan. It is combined with
                                // the role level that was just written to that account.
                                var enterpriseUserType = AuthSharedDataModel?.CurrentAccount?.EnterpriseUserType;

                                // Same balance-only rule as the account-switch case, applied to
                                // the paid plan's package.
                                var isOnlyBalance = userRoleLevel == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN ||
                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.OWNER) ||
                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.USER) ||
                                    (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN && enterpriseUserType == GPAAuthEnum.EnterpriseUserType.ADMIN);

                                IsShowRemainingBalance = isOnlyBalance;
                                IsShowRemainingDay = IsPaneOpen && !isOnlyBalance;

                                TooltipPlanOnlyBalance = $"{GPALanguageService.Instance.GetValue("Balance")} {GPAHelper.FormatCommaNumbers(SharedDataModel?.BalanceLeft ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";

                                // Unlike the account-switch case, CalculatorAmountAndSigPayAsSign
                                // is not called here before the tooltips are rebuilt.
                                if (isOnlyBalance)
                                {
                                    IsShowRemainingDayValueWithPane = false;
                                    TooltipPlanAndSignatures = $"{GPALanguageService.Instance.GetValue("Balance")} {SharedDataModel?.BalanceLeft:N0} {GPALanguagesHelper.Instance.Text["VND"]}\n{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
                                }
                                else
                                {
                                    IsShowRemainingDayValueWithPane = !IsPaneOpen;
                                    TooltipPlanAndSignatures = $"{GPALanguageService.Instance.GetValue("RemainingDays")} {SharedDataModel?.DaysRemaining}\n{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
                                }
                            }

                            // Raised for every message of these four types, even when the payload
                            // had an unexpected type and nothing was changed.
                            OnPropertyChanged(nameof(PlanBillingSharedDataModel));
                            break;
                        }

                    case GPAMVVMEnum.MessageType.CHANGE_SETTING_NOTIFICATION:
                        {
                            // The handler yields here and the three settings are read only after
                            // the pause. Meanwhile the sender's Send has already returned.
                            await Task.Delay(1000);

                            // The badge stays on if any one of the three notification settings is
                            // enabled. It turns off only when all three are disabled.
                            var isNotify = GetNotifySetting("SYS NOTIFY") || GetNotifySetting("SYS NOTIFY CERT") || GetNotifySetting("SYS NOTIFY PAYMENTS");
                            if (isNotify)
                            {
                                // Enabled notifications show the badge and the alert icon, with a
                                // tooltip holding the current notification count.
                                AppModelBase.IsShowValueBadgeNotify = true;
                                SymbolIconNotifications = "Alert24";
                                TooltipNotifications = $"{GPANotificationsService.Instance.Notifications.Count} {GPALanguagesHelper.Instance.Text["Notifications"]}";
                            }
                            else
                            {
                                // With every notification setting off, the badge is hidden and the
                                // snooze icon and the notifications-off text are shown instead.
                                AppModelBase.IsShowValueBadgeNotify = false;
                                SymbolIconNotifications = "AlertSnooze24";
                                TooltipNotifications = $"{GPALanguagesHelper.Instance.Text["NotificationsOff"]}";
                            }

                            break;
                        }

                    case GPAMVVMEnum.MessageType.GOV_EVENT_APP_SIGN_INITIAL:
                        {
                            try
                            {
                                // A payload that is not a gov socket request is only logged. The
                                // break leaves the message switch, though the finally block below
                                // still runs.
                                if (messageViewModelService.Payload is not GPAWebSocketGovBaseReq payload)
                                {
                                    Logger.Warn("CAN\'T SIGN GATEWAY CAUSE PAYLOAD IS NOT FROM GOV");
                                    break;
                                }

                                var isNotMainCertVM = false;
                                // If another view is current, the details command runs on the UI
                                // thread. Dispatcher.Invoke is synchronous, so the navigation has
                                // finished before the login check below.
                                if (GPAMainViewModel.SharedCurrentViewModel is not GPAMainCertViewModel)
                                {
                                    isNotMainCertVM = true;
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        DetailsCertificateCommand.Execute(null);
                                    });
                                }
                                else
                                {
                                    // The loading view is shown only when this view model is
                                    // already current. Closing it depends on
                                    // AppModelBase.WebSocketGovBaseReq in the finally block.
                                    await GPAHelper.ShowLoadingAsync(0);
                                }

                                // Read after the navigation above. If the login view is still
                                // current, signing stops without sending any error to the gov
                                // socket.
                                if (GPAMainViewModel.SharedCurrentViewModel is GPAMainLoginViewModel)
                                {
                                    Logger.Error("CA\'NOT SIGN GATEWAY CAUSE NOT LOGIN");
                                    break;
                                }

                                // Stays null unless the ONE_FILE branch composes a signing URL.
                                string? fullUrlGetway = null;
                                var functionId = payload.FunctionId;
                                // Only ONE_FILE is signed. Package, office and CMS requests get a
                                // five-second tray warning with no error sent back, and any other
                                // function id does nothing.
                                switch (functionId)
                                {
                                    case (int)GPAGovAPIEnum.GovFunctionIdResp.DOCUMENT_PACKAGE:
                                    case (int)GPAGovAPIEnum.GovFunctionIdResp.DRAFTING_PACKAGE:
                                        {
                                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportXML"], BalloonIcon.Warning, 5000);
                                            break;
                                        }

                                    case (int)GPAGovAPIEnum.GovFunctionIdResp.ONE_FILE:
                                        {
                                            // The first argument is base64 file content; its
                                            // decoded bytes are hashed with SHA256. A null or
                                            // empty Args, or text that is not valid base64, throws
                                            // and ends in the catch below, which sends error code
                                            // -1.
                                            var fileDigest = GPACryptoHelper.HashComputeBytes(Convert.FromBase64String(payload.Args![0]), GPACryptoEnum.HashAlgorithmType.SHA256);
                                            if (fileDigest is null)
                                            {
                                                Logger.Error("CAN\'T SIGN GATEWAY CAUSE CAN\'T GET FILE DIGEST");
                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            // The digest is sent as hex, while the content is
                                            // passed on as the original base64 string. The file
                                            // name is fixed and is reused as the workflow name.
                                            var fileData = new GPAGetwayUploadFileDataReq()
                                            {
                                                FileUpload = new GPAGetwayUploadFileDataReq.FileMetadata()
                                                {
                                                    FileName = "FileToSign.pdf",
                                                    FileDigest = GPACryptoHelper.ConvertToHex(fileDigest),
                                                    FileContent = payload.Args[0],
                                                },
                                            };
                                            // A null response and an unsuccessful response both
                                            // send ERROR_INVALID_DOCUMENT_PROPERTIES to the gov
                                            // socket. Only the unsuccessful case also shows the
                                            // corrupted-file message box.
                                            var uploadFileResponse = await API.GPAAPIManagement.Getway.Instance.UploadFileAsync(fileData);
                                            if (uploadFileResponse is null)
                                            {
                                                Logger.Error("CAN\'T SIGN GATEWAY CAUSE UPLOAD FILE RESP IS NULL");
                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            if (!uploadFileResponse.IsSuccess)
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    Logger.Error("CAN\'T CHECK STATUS FILE UPLOAD GETWAY");
                                                    GPAHelper.ShowMsgBox(GPALanguagesHelper.Instance.Text["MsgBoxSignFileCorrupted"], GPALanguagesHelper.Instance.Text["MsgBoxWarning"], ButtonType.OK, MsgBoxImage.Warning);
                                                });

                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            // The upload token is used both for polling and as the
                                            // workflow's file token.
                                            var fileToken = uploadFileResponse.Token;
                                            var isUploadSuccess = false;
                                            // Polls up to 36 times with a 5000 ms pause after each
                                            // response that is not yet UPLOADED. A file that never
                                            // reaches UPLOADED waits about 36 × 5 s = 180 s plus
                                            // request time, and then fails below.
                                            for (var i = 0; i < 36; i++)
                                            {
                                                var checkUploadFileResponse = await API.GPAAPIManagement.Getway.Instance.CheckUploadFileAsync(fileToken);
                                                if (checkUploadFileResponse is null)
                                                {
                                                    Logger.Error("CAN\'T SIGN GATEWAY CAUSE CHECK UPLOAD FILE RESP IS NULL");
                                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                    break;
                                                }

                                                if (!checkUploadFileResponse.IsSuccess)
                                                {
                                                    Logger.Error("CAN\'T CHECK STATUS FILE UPLOAD GETWAY");

                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        GPAHelper.ShowMsgBox(GPALanguagesHelper.Instance.Text["MsgBoxSignFileCorrupted"], GPALanguagesHelper.Instance.Text["MsgBoxWarning"], ButtonType.OK, MsgBoxImage.Warning);
                                                    });

                                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                    break;
                                                }

                                                Logger.Debug($"CHECK UPDATE FILE RESP\n{JsonConvert.SerializeObject(checkUploadFileResponse, Formatting.Indented)}");
                                                // The status is compared ignoring case, so
                                                // "uploaded" also counts as done. A null Status
                                                // throws here and is handled by the catch below.
                                                if (checkUploadFileResponse.Status.Equals("UPLOADED", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    isUploadSuccess = true;
                                                    break;
                                                }

                                                await Task.Delay(5000);
                                            }

                                            // Reached when polling ended without an UPLOADED
                                            // status. The user sees the corrupted-file message and
                                            // the gov socket receives the invalid-document error.
                                            if (!isUploadSuccess)
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    GPAHelper.ShowMsgBox(GPALanguagesHelper.Instance.Text["MsgBoxSignFileCorrupted"], GPALanguagesHelper.Instance.Text["MsgBoxWarning"], ButtonType.OK, MsgBoxImage.Warning);
                                                });

                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            // The workflow type is the description attached to the
                                            // PDF MIME enum value.
                                            var fileTypeUpload = GPAEnumExtension.GetDescription(GPAAPIEnum.MimeType.PDF);
                                            // Builds a parallel workflow with one signer and one
                                            // file, with arrangement and header/footer turned off.
                                            // The domain comes from the origin of the current
                                            // websocket connection, or from an empty string when
                                            // there is no connection info.
                                            var createWorkflowReq = new GPAGetwayCreateWorkflowDataReq()
                                            {
                                                Type = fileTypeUpload,
                                                Name = fileData.FileUpload?.FileName ?? string.Empty,
                                                ProcessType = "parallel",
                                                ArrangementEnabled = false,
                                                VisibleHeaderFooter = false,
                                                Domain = GPAHelper.GetDomain(GPAWebsocketServer.Instance.ConnectionInfo?.Origin ?? string.Empty, true),
                                                Signers =
                                                [
                                                    new GPAGetwaySignerObj()
                                                    {
                                                        // The signer's code, name, surname and email come
                                                        // from the shared Keycloak user info. Each falls
                                                        // back to an empty string when that info or the
                                                        // field is missing.
                                                        Id = "token",
                                                        Code = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid ?? string.Empty,
                                                        Name = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Name ?? string.Empty,
                                                        Surname = GPAMainLoginViewModel.SharedKeycloakUserInfo?.GivenName ?? string.Empty,
                                                        SigningPurpose = "signature",
                                                        Email = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Email ?? string.Empty,
                                                        SigningOptions =
                                                        [
                                                            new GPAGetwaySigningOptionObj()
                                                            {
                                                                SmartId =
                                                                [
                                                                    "SMART_ID_VNEID",
                                                                ],
                                                            },
                                                        ],
                                                        Pdf = new GPAGetwayPdfInfoObj()
                                                        {
                                                            Reason = string.Empty,
                                                        },
                                                    },
                                                ],
                                                Files =
                                                [
                                                    new GPAGetwayFileItemObj()
                                                    {
                                                        // Links the workflow to the file uploaded and
                                                        // confirmed above.
                                                        Token = fileToken,
                                                    },
                                                ],
                                            };
                                            // A null response only sends the socket error. An
                                            // unsuccessful one also shows the corrupted-file
                                            // message box, the same split as for the upload.
                                            var createWorkflowResponse = await API.GPAAPIManagement.Getway.Instance.CreateWorkflowAsync(createWorkflowReq);
                                            if (createWorkflowResponse is null)
                                            {
                                                Logger.Error("CAN\'T SIGN GATEWAY CAUSE CREATE WORKFLOW RESP ");
                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            if (!createWorkflowResponse.IsSuccess)
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    GPAHelper.ShowMsgBox(GPALanguagesHelper.Instance.Text["MsgBoxSignFileCorrupted"], GPALanguagesHelper.Instance.Text["MsgBoxWarning"], ButtonType.OK, MsgBoxImage.Warning);
                                                });

                                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov((int)GPAGetwayEnum.ErrorSignGov.ERROR_INVALID_DOCUMENT_PROPERTIES);
                                                break;
                                            }

                                            var fullUrlBaseGetway = string.Empty;
                                            // The live base URL is always used for the signing
                                            // page.
                                            fullUrlBaseGetway = GPAAPIConfigurations.Instance.Getway.BaseUrlLive;
                                            var getwayLang = GPAHelper.IsVNLang() ? "vi" : "en";
                                            // URL layout is base/view/signing/{workflow
                                            // token}?access_token={signers token}&locale=vi or en.
                                            // A Vietnamese UI gives locale=vi; every other UI
                                            // language gives en.
                                            fullUrlGetway = $"{fullUrlBaseGetway}/view/signing/{createWorkflowResponse.Token}?access_token={createWorkflowResponse.Signers?.Token}&locale={getwayLang}";
                                            // The logged URL replaces the access token with ***,
                                            // so the token is not written to the log. The URL
                                            // passed to the command below still carries it.
                                            Logger.Debug($"[GETWAY URL]\n{fullUrlBaseGetway}/view/signing/{createWorkflowResponse.Token}?access_token=***&locale={getwayLang}");

                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                // Navigation goes through the guarded command on the
                                                // UI thread. The true argument marks a socket request,
                                                // so the gateway view opens this request's page.
                                                GuardedGetwayCommand.Execute(new object[] { fullUrlGetway, true });
                                            });
                                            // Leaves only the function-id switch. The finally
                                            // block then runs before the outer break.
                                            break;
                                        }

                                    case (int)GPAGovAPIEnum.GovFunctionIdResp.OFFICE:
                                        {
                                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportOffice"], BalloonIcon.Warning, 5000);
                                            break;
                                        }

                                    case (int)GPAGovAPIEnum.GovFunctionIdResp.CMS:
                                        {
                                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportCMS"], BalloonIcon.Warning, 5000);
                                            break;
                                        }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the signing flow is reported to the user. The
                                // gateway navigation item is then deactivated and hidden, and the
                                // gov socket receives -1 as the error code, unlike the
                                // ERROR_INVALID_DOCUMENT_PROPERTIES code used on the earlier
                                // failure paths.
                                Logger.Error(ex);
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    GPAHelper.ShowMsgBox(GPALanguagesHelper.Instance.Text["MsgBoxSignFileCorrupted"], GPALanguagesHelper.Instance.Text["MsgBoxWarning"], ButtonType.OK, MsgBoxImage.Warning);
                                });

                                IsActiveNaviItemGetway = false;
                                IsVisibilityNaviItemGetway = false;

                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
                            }
                            finally
                            {
                                // Loading is closed only while a gov request is still stored. The
                                // cancel and finish cases clear that field, so once they have run,
                                // this check no longer closes loading.
                                if (AppModelBase.WebSocketGovBaseReq != null)
                                {
                                    await GPAHelper.CloseLoadingAsync();
                                }
                            }

                            break;
                        }

                    case GPAMVVMEnum.MessageType.GOV_EVENT_APP_SIGN_STATUS:
                        {
                            if (messageViewModelService.Payload is not GPAWebSocketGovBaseReq payload)
                            {
                                break;
                            }

                            // Status messages mark the gateway item active and visible. They then
                            // reopen the stored GetwayUrl with false, so unlike the initial
                            // request this call is not marked as coming from a socket request.
                            SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.GETWAY);
                            IsVisibilityNaviItemGetway = true;

                            GuardedGetwayCommand.Execute(new object[] { GetwayUrl, false });
                            break;
                        }

                    case GPAMVVMEnum.MessageType.GOV_SIGN_CANCLE_BY_APP:
                    case GPAMVVMEnum.MessageType.GOV_SIGN_CANCLE_BY_GOV:
                    case GPAMVVMEnum.MessageType.GOV_SIGN_FINISHED:
                        {
                            // Cancel from either side and finish all hide the gateway item and
                            // return to the certificate details.
                            IsVisibilityNaviItemGetway = false;

                            DetailsCertificateCommand.Execute(null);
                            // Only an app-side cancel sends the canceled notice to the gov socket.
                            if (messageType == GPAMVVMEnum.MessageType.GOV_SIGN_CANCLE_BY_APP)
                            {
                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendCanceledSignGov();
                            }

                            // Clearing the stored request ends the current gov signing session. It
                            // also changes the loading check in the initial-sign finally block.
                            AppModelBase.WebSocketGovBaseReq = null;
                            break;
                        }

                    case GPAMVVMEnum.MessageType.LOGOUT:
                    case GPAMVVMEnum.MessageType.GOV_LOGOUT:
                        {
                            Logger.Debug("[LOGOUT]");

                            // Removes this instance from the action guard service's trusted
                            // contexts before messenger registrations are dropped.
                            GPAApplicationActionGuardService.Instance.UnregisterTrustedSICContext(this);

                            // After this, the instance receives no further messages from the
                            // default messenger, including later login-related ones.
                            WeakReferenceMessenger.Default.UnregisterAll(this);
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Because the method is async void, this catch handles every exception that
                // escapes a case, including billing and notification cases that are unrelated to
                // signing. Each one is logged and broadcast as GOV_SIGN_ERROR with a newly
                // constructed payload.
                Logger.Error(ex);
                _ = WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_ERROR, new()));
            }
        }
    }
}
