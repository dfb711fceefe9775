/*
 * Loads signing certificates from remote services into the shared certificate model, and runs the
 * account loaders used after login: pending invitations, account settings and statistics. Both
 * certificate loaders follow one path: they may show a loading popup, then fetch certificate lists
 * and decode each Base64 value into an X509 certificate. They then rebuild the shared collection
 * through a helper, close the popup, filter and sort by ValidFrom, and publish an observable
 * collection and a first choice. The account loaders log every failure and return false; on an
 * expired token, the settings and statistics loaders instead return the result of a silent OAuth
 * login. GetInvitationsPendingAsync calls GetAccountStatisticsAsync only after an invitation is
 * matched and accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : Bases.GPABaseViewModel
    {
        #region Certificate
        /// <summary>
        /// Gathers VNeID certificates and the user's VNEID quota entries, then returns true only
        /// when at least one certificate passes the ValidFrom filter below. CertSharedDataModel is
        /// dereferenced with the null-forgiving operator, so it must be set before the call. With
        /// an empty UsernameInput nothing is fetched and certSmartCA stays empty, so the method
        /// ends with a null collection and returns false.
        /// </summary>
        protected async Task<bool> GetCertificatesVNeIDAsync(bool isShowLoading = false)
        {
            // An already open popup is reused rather than stacked with a second one.
            if (isShowLoading == true && WindowsPopupLoading is null)
            {
                WindowsPopupLoading = Helpers.GPAWindowHelper.ShowGPAPopupLoading();
            }

            List<Models.Certificates.GPACertInfoModel> certSmartCA = new List<Models.Certificates.GPACertInfoModel>();
            // Stays null unless certificates were gathered, which drives both CertFirstChosen and
            // the return value.
            List<Models.Certificates.GPACertInfoModel>? certSmartCAFinalList = null;

            if (string.IsNullOrEmpty(UsernameInput) == false)
            {
                // Clears the shared collection, so code reading it during the awaits below sees no
                // certificates from an earlier load.
                CertSharedDataModel!.CertCollection = null;

                #region Xác định số hợp động đang có thể ký của user (có gói đơn VNEID_BIZ không)
                // The account id falls back to -1 through the helper's defaultValueIfException
                // argument; the product id comes from the license.
                API.Response.Normal.Workflow.GPAWorkflowSettingProfileDataResp? workflowSettingProfileResp =
                await API.Workflow.GPAWorkflowAPI.SettingProfile(accountId: Helpers.GPAAccountHelper.GetCurrentAccountId(defaultValueIfException: -1), productId: Helpers.GPAHelper.GetProductIdFromLicense());

                if (workflowSettingProfileResp is not null)
                {
                    if (SharedDataModel is not null && SharedDataModel.CurrentAccount is not null)
                    {
                        // Keeps only entries whose Name equals "VNEID_BIZ" or "VNEID_EDUMED"
                        // exactly, with a case-sensitive match; a null Data yields a null allow
                        // list.
                        SharedDataModel.CurrentAccount.UserQuotaAllowList = workflowSettingProfileResp.Data?.Where(x => !string.IsNullOrEmpty(x.Name) && (x.Name.Equals("VNEID_BIZ") || x.Name.Equals("VNEID_EDUMED"))).ToList();
                    }
                }
                #endregion

                #region Kiểm tra và lấy certificates VNEID
                API.Response.Normal.VNEID.GPAVNEIDListCertsResp? certVNeIDListResp = await API.VNEID.GPAVNEIDAPI.ListCerts();

                if (certVNeIDListResp is not null && certVNeIDListResp.Data is not null && certVNeIDListResp.Data.Count > 0)
                {
                    // A new collection is created only when the response has at least one entry.
                    CertSharedDataModel!.CertCollection = new X509Certificate2Collection();

                    foreach (Models.Certificates.GPACertInfoModel certInfoModel in certVNeIDListResp.Data)
                    {
                        // Entries with no Base64 value are left out of the X509 collection but are
                        // still added to certSmartCA by the AddRange below, so the two can differ
                        // in count.
                        if (string.IsNullOrEmpty(certInfoModel.Base64Value))
                        {
                            continue;
                        }

                        // There is no catch here, so invalid Base64 (FormatException) or
                        // unreadable certificate bytes (CryptographicException) propagate out of
                        // the returned task.
                        X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfoModel.Base64Value));

                        CertSharedDataModel!.CertCollection.Add(x509Certificate2);
                    }

                    certSmartCA.AddRange(certVNeIDListResp.Data);
                }
                #endregion
            }

            // Runs whether or not anything was fetched and replaces the shared collection with the
            // helper's result built from the gathered info models.
            CertSharedDataModel!.CertCollection = Helpers.GPASignLibHelper.CertificateToX509Certificate2Collection(certSmartCA: certSmartCA);

            // The popup closes once the network calls are done; the filtering and sorting that
            // follow are local.
            if (isShowLoading == true && WindowsPopupLoading is not null && WindowsPopupLoading.IsLoaded == true)
            {
                WindowsPopupLoading.Close();
            }

            if (certSmartCA is not null && certSmartCA.Count > 0)
            {
                // Entries whose ValidFrom fails to parse, or parses earlier than this instant, are
                // dropped. A value the helper parses to 2009-01-01 is removed, and one parsed to
                // 2023-03-15 is kept. DateTime comparison uses ticks only, so the Utc kind does
                // not affect the result.
                DateTime threshold = new DateTime(2010, 9, 23, 0, 0, 0, DateTimeKind.Utc);

                // Sorts by parsed ValidFrom ascending, then by Subject, Issuer and FriendlyName.
                // ValidFrom is parsed a second time for the sort key, and Info is dereferenced for
                // every remaining entry.
                certSmartCAFinalList = certSmartCA
                    .Where(c => {
                        var parsedDate = Helpers.GPADateTimeHelper.Parse(c.ValidFrom, Enums.GPAHelperEnum.DateTimePattern.DateMonthYearFull, Enums.GPAHelperEnum.DateTimeDelimiter.Slash);
                        return parsedDate.HasValue && parsedDate.Value >= threshold;
                    })
                    .OrderBy(cert => Helpers.GPADateTimeHelper.Parse(cert.ValidFrom, Enums.GPAHelperEnum.DateTimePattern.DateMonthYearFull, Enums.GPAHelperEnum.DateTimeDelimiter.Slash))
                    .ThenBy(x => x.Info.Subject)
                    .ThenBy(x => x.Info.Issuer)
                    .ThenBy(x => x.Info.FriendlyName)
                    .ToList();
            }
            else
            {
                // With nothing gathered, the collection is nulled, so the observable collection
                // below is built from null.
                CertSharedDataModel!.CertCollection = null;
            }

            // Built from the shared X509 collection, not from the date-filtered list, so it may
            // hold certificates the filter dropped.
            CertSharedDataModel!.CertObservableCollection = Helpers.GPASignLibHelper.X509Certificate2CollectionToGPACertInfoObservableCollection(x509Certificate2Collection: CertSharedDataModel!.CertCollection);

            // The earliest-valid certificate after sorting, or null when no list was built.
            CertSharedDataModel!.CertFirstChosen = certSmartCAFinalList?.FirstOrDefault();

            // A null list makes the lifted comparison false, so both "nothing fetched" and "all
            // filtered out" return false.
            return certSmartCAFinalList?.Count > 0;
        }

        /// <summary>
        /// Same flow as the VNeID loader, but it merges SmartCA certificates with TrustedSIC
        /// device-status certificates and has no quota step.
        /// </summary>
        protected async Task<bool> GetCertificatesTrustedSICAsync(bool isShowLoading = false)
        {
            if (isShowLoading == true && WindowsPopupLoading is null)
            {
                WindowsPopupLoading = Helpers.GPAWindowHelper.ShowGPAPopupLoading();
            }

            List<Models.Certificates.GPACertInfoModel> certSmartCA = new List<Models.Certificates.GPACertInfoModel>();
            List<Models.Certificates.GPACertInfoModel>? certSmartCAFinalList = null;

            if (string.IsNullOrEmpty(UsernameInput) == false)
            {
                // Cleared before the awaits, as in the VNeID loader.
                CertSharedDataModel!.CertCollection = null;

                #region Kiểm tra và lấy certificates SmartCA
                API.Response.Normal.SmartCA.GPASmartCAListCertsResp? certSmartCAListResp = await API.SmartCA.GPASmartCAAPI.ListCerts();

                if (certSmartCAListResp is not null && certSmartCAListResp.Data is not null && certSmartCAListResp.Data.Count > 0)
                {
                    CertSharedDataModel!.CertCollection = new X509Certificate2Collection();

                    foreach (Models.Certificates.GPACertInfoModel certInfoModel in certSmartCAListResp.Data)
                    {
                        if (string.IsNullOrEmpty(certInfoModel.Base64Value))
                        {
                            continue;
                        }

                        X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfoModel.Base64Value));

                        CertSharedDataModel!.CertCollection.Add(x509Certificate2);
                    }

                    certSmartCA.AddRange(certSmartCAListResp.Data);
                }
                #endregion

                #region Kiểm tra và lấy list certificates TrustedSIC
                // TrustedSIC certificates are appended after the SmartCA ones, so certSmartCA
                // holds both sources before filtering.
                API.Response.Normal.TrustedSIC.GPATrustedSICGetRequestDeviceStatusResp? getRequestDeviceStatusResp = await API.TrustedSIC.GPATrustedSICAPI.GetRequestDeviceStatus();

                if (getRequestDeviceStatusResp is not null && getRequestDeviceStatusResp.Data is not null && getRequestDeviceStatusResp.Data.CertStatus is not null)
                {
                    List<Models.Certificates.GPACertInfoModel>? certStatusList = getRequestDeviceStatusResp.Data.CertStatus;

                    if (certStatusList is not null)
                    {
                        // Creates a collection only when the SmartCA step left none, so SmartCA
                        // certificates already added are kept.
                        if (CertSharedDataModel!.CertCollection is null)
                        {
                            CertSharedDataModel!.CertCollection = new X509Certificate2Collection();
                        }

                        foreach (Models.Certificates.GPACertInfoModel certInfoModel in certStatusList)
                        {
                            // As with SmartCA, blank entries are skipped for the X509 collection
                            // but still reach certSmartCA through the AddRange below.
                            if (string.IsNullOrEmpty(certInfoModel.Base64Value))
                            {
                                continue;
                            }

                            X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfoModel.Base64Value));

                            CertSharedDataModel!.CertCollection.Add(x509Certificate2);
                        }

                        certSmartCA.AddRange(certStatusList);
                    }
                }
                #endregion
            }

            // Replaces the merged collection with the helper's result over both sources combined.
            CertSharedDataModel!.CertCollection = Helpers.GPASignLibHelper.CertificateToX509Certificate2Collection(certSmartCA: certSmartCA);

            if (isShowLoading == true && WindowsPopupLoading is not null && WindowsPopupLoading.IsLoaded == true)
            {
                WindowsPopupLoading.Close();
            }

            if (certSmartCA is not null && certSmartCA.Count > 0)
            {
                // Same threshold and sort keys as the VNeID loader, so both loaders choose
                // CertFirstChosen the same way.
                DateTime threshold = new DateTime(2010, 9, 23, 0, 0, 0, DateTimeKind.Utc);

                certSmartCAFinalList = certSmartCA
                    .Where(c =>
                    {
                        var parsedDate = Helpers.GPADateTimeHelper.Parse(c.ValidFrom,
                            Enums.GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                            Enums.GPAHelperEnum.DateTimeDelimiter.Slash);
                        return parsedDate.HasValue && parsedDate.Value >= threshold;
                    })
                    .OrderBy(cert => Helpers.GPADateTimeHelper.Parse(cert.ValidFrom,
                                         Enums.GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                         Enums.GPAHelperEnum.DateTimeDelimiter.Slash))
                    .ThenBy(x => x.Info.Subject)
                    .ThenBy(x => x.Info.Issuer)
                    .ThenBy(x => x.Info.FriendlyName)
                    .ToList();
            }
            else
            {
                // Nulled when neither source returned entries.
                CertSharedDataModel!.CertCollection = null;
            }

            CertSharedDataModel!.CertObservableCollection = Helpers.GPASignLibHelper.X509Certificate2CollectionToGPACertInfoObservableCollection(x509Certificate2Collection: CertSharedDataModel!.CertCollection);

            CertSharedDataModel!.CertFirstChosen = certSmartCAFinalList?.FirstOrDefault();

            // False when nothing was fetched or every entry failed the date filter.
            return certSmartCAFinalList?.Count > 0;
        }
        #endregion

        #region Receiver
        /// <summary>
        /// Acts only on the SignupCommand action name, passing this view model's type as the
        /// command parameter; an empty or any other value does nothing. Being async void, its
        /// caller cannot await it or observe exceptions from it.
        /// </summary>
        public async void Receive(Services.GPAMessageViewModelService messageViewModelService)
        {
            if (string.IsNullOrEmpty(messageViewModelService.ActionHandlerParam) is false)
            {
                switch (messageViewModelService.ActionHandlerParam)
                {
                    case nameof(SignupCommand):
                        {
                            SignupCommand.Execute(typeof(GPAMainLoginViewModel));
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// The RelayCommand attribute generates a command property that wraps this method.
        /// </summary>
        [RelayCommand]
        public async Task LoginWindowHello(object obj)
        {
            try
            {
                // Without a navigation service there is nowhere to push the screen, so the call
                // does nothing.
                if (_navigationService == null)
                {
                    return;
                }

                // Accounts without a citizen profile fall back to the regular login command with
                // the same parameter.
                if (!_sharedDataModel.CheckIfHaveCitizenProfile())
                {
                    this.LoginCommand.Execute(obj);
                    return;
                }

                if (await GPAPassKeyManager.Instance.IsPublicKeyCredentialUserVerifyingPlatformAuthenticatorAvailable())
                {
                    return;
                }

                GPADisplayLoginViewModel updatedGPASendOTPViewModel = new GPADisplayLoginViewModel(_navigationService, GPAMVVMEnum.MessageType.LOGIN_WINDOWS_HELLO, _sharedDataModel, _certSharedDataModel);
                // Close and back actions are cleared, so the pushed screen gets no handlers for
                // them.
                updatedGPASendOTPViewModel.CloseAction = null;
                updatedGPASendOTPViewModel.BackAction = null;

                await _navigationService.PushViewModelAsync(updatedGPASendOTPViewModel);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the command always completes normally.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns true only when a pending invitation with exactly this id is found,
        /// ShouldAcceptInvitationAsync approves it, and account statistics load.
        /// </summary>
        public async Task<bool> GetInvitationsPendingAsync(string invitationId = "", bool isReload = false)
        {
            try
            {
                var identity = SharedAuthDataModel?.AccountProfile?.Identity;
                var currentAccount = SharedAuthDataModel?.CurrentAccount;

                // PersonalNumber must have at least 9 characters; "12345678" returns false. The
                // null-conditional first operand short-circuits, so the unguarded access after ||
                // runs only when CurrentAccount is not null.
                if (string.IsNullOrEmpty(currentAccount?.PersonalNumber) || SharedAuthDataModel.CurrentAccount.PersonalNumber.Length < 9)
                {
                    Logger.Error("GET INVITATION PENDING FAILED BECAUSE CCCD IS NULL OR EMPTY");
                    return false; // else System.ArgumentException: 'Value cannot be null or empty. (Parameter 'citizenID')'
                }

                if (string.IsNullOrEmpty(currentAccount?.PhoneNumber))
                {
                    Logger.Error("GET INVITATION PENDING FAILED BECAUSE PHONE IS NULL OR EMPTY");
                    return false; // else System.ArgumentException: 'Value cannot be null or empty. (Parameter 'phoneNumber')'
                }

                // Sends identity.CitizenPid, not the PersonalNumber checked above. identity has no
                // null check, so a null there throws, is caught below, and returns false.
                var getInvitationsPendingResp = await GPAAPI.Instance.User.Invitation.GetInvitationsPendingAsync(
                    owner_cccd: identity.CitizenPid,
                    owner_phone_number: currentAccount.PhoneNumber
                    );

                if (getInvitationsPendingResp == null)
                {
                    Logger.Error("GET INVITATION PENDING FAILED RESPÓNE IS NULL");
                    return false;
                }

                // Unlike the settings and statistics loaders, an expired token here only logs and
                // returns false, with no silent re-login.
                if (!getInvitationsPendingResp.IsSuccess)
                {
                    if (getInvitationsPendingResp.IsExpired)
                    {
                        Logger.Error("GET INVITATION PENDING FAILED BECAUSE TOKEN IS EXPIRED");
                        return false;
                    }
                    else if (string.IsNullOrEmpty(getInvitationsPendingResp.MessageSystem))
                    {
                        Logger.Error("GET INVITATION PENDING FAILED");
                        return false;
                    }
                    else
                    {
                        Logger.Error(getInvitationsPendingResp.MessageSystem + "\n" + getInvitationsPendingResp.Message);
                        return false;
                    }
                }

                if (getInvitationsPendingResp.Data == null
                    || getInvitationsPendingResp.Data.Count == 0)
                {
                    Logger.Error("INVITATION DATA LIST COUNT == 0");
                    return false;
                }

                // The first entry whose InvitationId equals the argument exactly; a mismatch
                // returns false.
                var invitationModel = getInvitationsPendingResp.Data.FirstOrDefault(d => d.InvitationId == invitationId);
                if (invitationModel == null)
                {
                    Logger.Error("NOT FOUND INVITATION");
                    return false;
                }
                

                // A false result stops the flow before statistics are fetched.
                if (await ShouldAcceptInvitationAsync(invitationModel, isReload) == false)
                {
                    return false;
                }

                //gọi api GetAccountStatistics
                if (await GetAccountStatisticsAsync() == false)
                {
                    return false;
                }

                // The daily sync count is reset to 0 before the GUI is notified.
                this.AppModel.SyncSettings.SyncNumberOfFilesEveryday = 0;
                //nếu user co role la chu thi ko phai sync
                if (identity.Roles?.Count != 0)
                {
                    // Raises a change notification for ShowIsAccepted without assigning it.
                    GPAGUIHelper.Instance.OnPropertyChanged(nameof(GPAGUIHelper.Instance.ShowIsAccepted));
                }

                Logger.Debug("POST => SendSecondarySync => StartSyncFiles");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// isShowLoading is only forwarded to the silent OAuth login; skipShowBuyNewPlan suppresses
        /// the new-account check at the end.
        /// </summary>
        protected async Task<bool> GetSettingAccountProfileAsync(bool isShowLoading = false, bool skipShowBuyNewPlan = false)
        {
            try
            {
                Logger.Debug($"GET SETTING START {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");

                var getAccountSettingsResp = await GPAAPI.Instance.User.GetAccountSettingsProfileAysnc();
                Logger.Debug($"GET SETTING END {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");

                if (getAccountSettingsResp == null)
                {
                    Logger.Error("GET SETTING PROFILE FAILED BECAUSE getAccountSettingsResp IS NULL");
                    return false;
                }

                // The expired flag is checked only after IsSuccess is false; on expiry, the silent
                // login's result becomes this method's result.
                if (!getAccountSettingsResp.IsSuccess)
                {
                    if (getAccountSettingsResp.IsExpired)
                    {
                        return await GPAOAuth2ReceiverV2.Instance.LoginSilentOAuthAsync(isShowLoading);
                    }

                    Logger.Error("GET SETTING PROFILE FAILED RESPONE IS NULL");
                    return false;
                }

                if (getAccountSettingsResp.Data == null)
                {
                    Logger.Error("GET SETTING PROFILE FAILED Data IS NULL");
                    return false;
                }

                // update app model
                Logger.Debug("GET SETTING UPDATE APP SETTINGS => START");
                // App settings are updated before the account data model, and both receive the
                // same response data.
                GPAGUIHelper.Instance.UpdateAppSettings(getAccountSettingsResp.Data);
                Logger.Debug("GET SETTING UPDATE APP SETTINGS => END");

                Logger.Debug("GET SETTING UPDATE ACCOUNT PROFILE MODEL => START");
                GPAGUIHelper.Instance.SetNewAccDataModel(getAccountSettingsResp.Data);  // long update
                Logger.Debug("GET SETTING UPDATE ACCOUNT PROFILE MODEL => END");

                // AccountProfile and SyncSetting are dereferenced without checks; a null there
                // throws and is caught, returning false.
                if (_sharedDataModel.AccountProfile.SyncSetting.NumberFilesToSyncEveryDay == null)
                {
                    // When the server leaves the daily file count unset, the app model's
                    // NumberOfFilesCanSyncEveryday is copied in.
                    _sharedDataModel.AccountProfile.SyncSetting.NumberFilesToSyncEveryDay = this.AppModel.SyncSettings.NumberOfFilesCanSyncEveryday;
                }

                // Cho phép chương tình sync được
                GPAGUIHelper.Instance.ShowIsAccepted = "True";

                // Chỉ Mua Bold Sign
                if (skipShowBuyNewPlan == false && (await GPAAPITestingHelper.Instance.IsAccountNewAsync()))
                {
                    Logger.Debug(" ACCOUNT IS NEW");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Loads account statistics into the shared auth model and the GUI helper;
        /// GetInvitationsPendingAsync depends on its result.
        /// </summary>
        protected async Task<bool> GetAccountStatisticsAsync(bool isShowLoading = false)
        {
            try
            {
                Logger.Debug($"GET STATISTIC START {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");
                var getAccountStatisticsResp = await GPAAPI.Instance.User.GetAccountStatisticsAysnc();

                Logger.Debug($"GET STATISTIC END {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");
                if (getAccountStatisticsResp == null)
                {
                    Logger.Error("GET ACCOUNT STAT FAILED RESPÓNE IS NULL");
                    return false;
                }
                else
                {
                    // Expiry is checked before IsSuccess here, so an expired response goes to
                    // silent login whatever its success flag.
                    if (getAccountStatisticsResp.IsExpired)
                    {
                        return await GPAOAuth2ReceiverV2.Instance.LoginSilentOAuthAsync(isShowLoading);
                    }

                    if (!getAccountStatisticsResp.IsSuccess)
                    {
                        Logger.Error("GET ACCOUNT STAT FAILED RESPÓNE IS NULL");
                        return false;
                    }

                    if (getAccountStatisticsResp.Data == null)
                    {
                        Logger.Error("GET ACCOUNT STAT FAILED Data IS NULL");
                        return false;
                    }

                    // The shared model is updated first, so the GUI helper then receives the
                    // freshly updated Statistics.
                    SharedAuthDataModel.UpdateStatisticsFromAccountStatistics(getAccountStatisticsResp.Data);
                    GPAGUIHelper.Instance.SetStatistics(SharedAuthDataModel.Statistics);
                }

                // SUCCESSFULLY
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

    }
}
