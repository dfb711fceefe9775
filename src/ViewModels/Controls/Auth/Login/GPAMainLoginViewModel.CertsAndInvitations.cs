/*
 * Loads the signed-in user's certificates at login and shows pending enterprise invitations.
 * LoadCertificates fetches credentials from the workflow API and builds one GPACertInfoModel per
 * credential. It raises expiry notifications measured against server time, flags certificates that
 * became valid in the last 24 hours as new, and publishes them to CertSharedDataModel. Every exit
 * path calls PrepareConfig before RegisterCertToStore, passing an empty list when nothing was
 * loaded. GetPendingInvitationList fetches either all pending invitations or one by id, fills a
 * shared dialog model and blocks on a modal dialog.
 */
using ValleVia.API;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Dialogs;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAHelperEnum;
using static ValleVia.Enums.GPAMVVMEnum;
using static ValleVia.Enums.GPASettingsEnum;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    /// <summary>
    /// View model login page
    /// </summary>
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Load cert wraper
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadCertificates(bool isShowLoading)
        {
            // Returns false when the API reports failure or an exception is thrown. Returns true
            // otherwise, including when the credential list is empty.
            try
            {
                // Guarantees AppModelBase.Notifications is a non-null collection before
                // notifications are added further down.
                if (AppModelBase.Notifications == null)
                {
                    AppModelBase.Notifications = [];
                }

                GPAWorkflowCredentialsCertDataResp respCert = await GPAAPIManagement.Workflow.Instance.GetCredentialListAsync(false, isShowLoading);
                if (!respCert.IsSuccess)
                {
                    // An expired refresh token suppresses the tray balloon, so only other failures
                    // show the load-failed hint, for 5000 ms.
                    if (!respCert.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoginLoadCertVNeIDFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    }

                    // Even on failure the VCSP helper is configured with the current token and
                    // user info and given an empty set, so the store reflects that nothing loaded.
                    GPAVCSPHelper.Instance.PrepareConfig(_keycloakTokenObj, SharedKeycloakUserInfo);
                    GPAVCSPHelper.Instance.RegisterCertToStore([]);

                    return false;
                }

                // An empty or null credential list counts as success: an empty set is registered
                // and true is returned.
                if (respCert.CredentialIDs == null || respCert.CredentialIDs.Count == 0)
                {
                    Logger.Warn("GET LIST CERT IS EMPTY");
                    GPAVCSPHelper.Instance.PrepareConfig(_keycloakTokenObj, SharedKeycloakUserInfo);
                    GPAVCSPHelper.Instance.RegisterCertToStore([]);
                    return true;
                }

                // Both collections receive the same model instances in the same order. globalCerts
                // feeds Certificates and the VCSP store, while filteredCerts feeds
                // FilteredCertificates and the new-certificate check.
                ObservableCollection<GPACertInfoModel> globalCerts = [];
                ObservableCollection<GPACertInfoModel> filteredCerts = [];

                // Server time comes back as a string in DateMonthYearFull with slash delimiters.
                // If it is null or empty, the expiry check below is skipped for every certificate.
                string? serverTime = await GPAHelper.GetServerTimeAndParseGMT7(DateTimePattern.DateMonthYearFull, DateTimeDelimiter.Slash);
                if (!string.IsNullOrEmpty(serverTime))
                {
                    Logger.Debug($"SERVER DT CHECK EXP CERT {serverTime}");
                }

                foreach (GPAWorkflowCredentialsCerrtDataObj cert in respCert.CredentialIDs)
                {
                    // Credentials without certificate data are dropped and appear in neither
                    // collection.
                    if (string.IsNullOrEmpty(cert.Cert)) { continue; }

                    // certHelper parses the certificate text; ValidFrom and ValidTo are kept as
                    // the strings GetCertificateInfo returns and are parsed again later.
                    GPACertificateHelper certHelper = new(cert.Cert);

                    GPACertInfoModel certInfoModel = new()
                    {
                        CredentialId = cert.CredentialId,
                        CertData = cert.Cert,

                        SerialNumber = certHelper.SerialNumber?.ToUpper() ?? string.Empty,
                        IssuerBy = certHelper.GetIssuerField("CN"),
                        IssuedTo = certHelper.GetSubjectField("CN"),
                        ValidFrom = certHelper.GetCertificateInfo()["NotBefore"],
                        ValidTo = certHelper.GetCertificateInfo()["NotAfter"],
                        Subject = certHelper.GetCertificateInfo()["Subject"],
                        Version = certHelper.GetCertificateInfo()["Version"],

                        IssuerDN = new ValleVia.VCSP.VcspUtils.IssuerDN()
                        {
                            C = cert.Issuer?.C ?? string.Empty,
                            O = cert.Issuer?.O ?? string.Empty,
                            CN = cert.Issuer?.CN ?? string.Empty,
                        },
                        IsNew = false,
                        Type = CertificateType.VNeID,
                    };

                    // CHECK DATE REMAINING
                    if (!string.IsNullOrEmpty(serverTime))
                    {
                        // Passes 30 as the check window in days. IsExpired is tested first, so an
                        // expired certificate gets only the expired notification, never also the
                        // will-expire one.
                        GPADateTimeHelper.DateCheckResult result = GPADateTimeHelper.CheckRemainingDays(serverTime, certInfoModel.ValidTo, 30);

                        if (result.IsExpired)
                        {
                            // The notification carries the certificate model itself as Data and
                            // the server time string as its DateTime.
                            GPANotificationsService.Instance.Add(new()
                            {
                                TitleKey = "NotificationsCertExpiredTitle",
                                SubTitleKey = "NotificationsCertExpiredSubTitle",
                                DateTime = serverTime,
                                Data = certInfoModel,
                                IsNew = true,
                                Type = NotifiationsType.CERTIFICATE,
                            });
                        }
                        else if(result.IsWithinCheckDays)
                        {
                            GPANotificationsService.Instance.Add(new()
                            {
                                TitleKey = "NotificationsCertWillExpiredTitle",
                                SubTitleKey = "NotificationsCertWillExpiredSubTitle",
                                DateTime = serverTime,
                                Data = certInfoModel,
                                IsNew = true,
                                Type = NotifiationsType.CERTIFICATE,
                            });
                        }
                    }

                    filteredCerts.Add(certInfoModel);
                    globalCerts.Add(certInfoModel);

                    certHelper = null;
                    certInfoModel = null;
                }

                // GET SERVER TIME CHECK IS NEW CERT
                DateTime? serverTimeCheck = DateTime.Now;

                // Server time is fetched a second time here; if that returns nothing, the local
                // DateTime.Now set just above is used instead.
                serverTime = await GPAHelper.GetServerTimeAndParseGMT7(DateTimePattern.DateMonthYearFull, DateTimeDelimiter.Slash);
                if (!string.IsNullOrEmpty(serverTime))
                {
                    serverTimeCheck = GPADateTimeHelper.Parse(serverTime, DateTimePattern.DateMonthYearFull, DateTimeDelimiter.Slash);
                }

                // Example: if server time is day D at 09:00, the threshold is day D−1 at 09:00. A
                // certificate valid from D−1 at 15:00 is marked new; one valid from D−2 is not.
                DateTime threshold = serverTimeCheck.Value.AddHours(-24);
                List<GPACertInfoModel> newCertItems = [.. filteredCerts.Where(c => GPADateTimeHelper.Parse(c.ValidFrom, DateTimePattern.DateMonthYearFull, DateTimeDelimiter.Slash) >= threshold)];

                foreach (var item in newCertItems)
                {
                    // The flag is set on the shared instances, so it shows in both collections.
                    item.IsNew = true;
                }

                // When CertSharedDataModel is null the shared lists are not updated, but the
                // certificates are still registered with VCSP below.
                if (CertSharedDataModel != null)
                {
                    CertSharedDataModel.Certificates = globalCerts;
                }

                if (CertSharedDataModel != null)
                {
                    CertSharedDataModel.FilteredCertificates = filteredCerts;
                }

                GPAVCSPHelper.Instance.PrepareConfig(_keycloakTokenObj, SharedKeycloakUserInfo);
                // Registers a copy of globalCerts, so later changes to the observable collection
                // don't alter what was passed here.
                GPAVCSPHelper.Instance.RegisterCertToStore([.. globalCerts]);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception logs the error, shows the generic system-error hint and clears the
                // registered certificates through an empty set.
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                GPAVCSPHelper.Instance.PrepareConfig(_keycloakTokenObj, SharedKeycloakUserInfo);
                GPAVCSPHelper.Instance.RegisterCertToStore([]);
                return false;
            }
        }

        /// <summary>
        /// Get pending invitation wraper
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetPendingInvitationList(string? invitationId = null, bool isReload = false)
        {
            // Returns true only after a dialog has been shown and closed, whatever the user chose.
            // A null or failed response, missing data or an exception return false without showing
            // anything.
            try
            {
                // A null or empty invitationId selects the list branch, which reads
                // EnterpriseInvitationData; any other value selects the single branch, which reads
                // EnterpriseInvitationDataById.
                var respInvitation = await GPAAPIManagement.Workflow.Instance.GetEnterpriseInvitationPendingList(invitationId);
                if (respInvitation == null)
                {
                    Logger.Warn("GET INVITATIONS PENDING RESP IS NULL (SKIP)");

                    return false;
                }

                if (!respInvitation.IsSuccess)
                {
                    Logger.Warn("GET INVITATIONS PENDING FAILED (SKIP)");

                    return false;
                }

                // This model is handed to the invitation view model and carries the invitations,
                // the preselection and the reload flag.
                GPADialogAuthharedDataModel combinedModel = new();

                if (string.IsNullOrEmpty(invitationId))
                {
                    var lstWfInvitations = respInvitation.EnterpriseInvitationData;
                    if (lstWfInvitations == null || lstWfInvitations.Count == 0)
                    {
                        Logger.Warn("LIST INVITATION DATA IS NULL OR EMPTY (SKIP)");

                        return false;
                    }

                    // The dialog is owned by the application's main window, so it stays in front
                    // of it while open.
                    var mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.ENTERPRISE_INVITATION);
                    var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogViewModel,
                        Owner = System.Windows.Application.Current.MainWindow
                    };

                    // The close button is shown only when the raw response holds more than one
                    // invitation, counted before entries without a role are skipped.
                    generalDialog.TitleBar.ShowClose = lstWfInvitations.Count > 1;

                    foreach (var item in lstWfInvitations)
                    {
                        // Invitations without a role are logged and left out. If every entry is
                        // skipped, EnterpriseInvitations stays null and the dialog is still shown.
                        if (string.IsNullOrEmpty(item.EnterpriseRole))
                        {
                            Logger.Warn($"INVITE ID {item.InvitationId} ENTERPRISE ROLE IS NULL");

                            continue;
                        }

                        // Unparsable roles fall back to USER; only ADMIN maps to the admin user
                        // type, and anything else maps to USER.
                        var enterRole = GPAHelper.ToEnum(item.EnterpriseRole, GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationRole.USER);
                        var enterpriseUserType = EnterpriseUserType.USER;
                        if (enterRole == GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationRole.ADMIN)
                            enterpriseUserType = EnterpriseUserType.ADMIN;

                        (combinedModel.EnterpriseInvitations ??= new()).Add(new GPAEnterpriseInvitationModel()
                            {
                                CompanyName = item.EnterpriseName ?? string.Empty,
                                EnterpriseUserType = enterpriseUserType,
                                InvitedBy = item.InvitedBy ?? string.Empty,
                                InviteTokenHash = item.InvitationTokenHash ?? string.Empty,
                            });
                    }

                    // Preselects the invitation only when exactly one survived the role filter.
                    if (combinedModel.EnterpriseInvitations?.Count == 1)
                    {
                        combinedModel.SelectedEnterpriseInvitation = combinedModel.EnterpriseInvitations.FirstOrDefault();
                    }

                    // isReload is forwarded only in this branch; the by-id branch leaves the
                    // model's default.
                    combinedModel.IsReloadWhenAcceptInvite = isReload;

                    // CloseAction lets the view model close the window it is shown in.
                    var enterpriseInvitationViewModel = new GPAEnterpriseInvitationViewModel(_navigationService, combinedModel)
                    {
                        CloseAction = () => generalDialog.Close()
                    };
                    mainDialogViewModel.NavigateToDialog(enterpriseInvitationViewModel);

                    // ShowDialog blocks until the dialog closes, so the caller resumes only after
                    // the user is done.
                    generalDialog.ShowDialog();

                    return true;
                }
                else
                {
                    var wfInvitationById = respInvitation.EnterpriseInvitationDataById;
                    if (wfInvitationById == null)
                    {
                        Logger.Warn($"INVITATION DATA BY ID IS NULL");

                        return false;
                    }

                    var mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.ENTERPRISE_INVITATION);
                    var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogViewModel,
                        Owner = System.Windows.Application.Current.MainWindow
                    };

                    // In the by-id branch the close button is always hidden.
                    generalDialog.TitleBar.ShowClose = false;

                    // Unlike the list branch, an empty role is not skipped here; it goes straight
                    // to ToEnum with the USER fallback.
                    var enterRole = GPAHelper.ToEnum(wfInvitationById.EnterpriseRole, GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationRole.USER);
                    var enterpriseUserType = EnterpriseUserType.USER;
                    if (enterRole == GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationRole.ADMIN)
                        enterpriseUserType = EnterpriseUserType.ADMIN;

                    combinedModel.EnterpriseInvitations = new ObservableCollection<GPAEnterpriseInvitationModel>
                    {
                        new GPAEnterpriseInvitationModel()
                        {
                            CompanyName = wfInvitationById.EnterpriseName ?? string.Empty,
                            EnterpriseUserType = enterpriseUserType,
                            InvitedBy = wfInvitationById.InvitedBy ?? string.Empty,
                            InviteTokenHash = wfInvitationById.InvitationTokenHash ?? string.Empty,
                        }
                    };
                    // With a single invitation, it is always preselected.
                    combinedModel.SelectedEnterpriseInvitation = combinedModel.EnterpriseInvitations.FirstOrDefault();

                    var enterpriseInvitationViewModel = new GPAEnterpriseInvitationViewModel(_navigationService, combinedModel)
                    {
                        CloseAction = () => generalDialog.Close()
                    };
                    mainDialogViewModel.NavigateToDialog(enterpriseInvitationViewModel);

                    generalDialog.ShowDialog();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at warning level only; unlike certificate loading, no tray
                // hint is shown.
                Logger.Warn($"GET INVITATIONS PENDING (SKIP) FAILED CAUSE", ex);

                return false;
            }
        }
    }
}
