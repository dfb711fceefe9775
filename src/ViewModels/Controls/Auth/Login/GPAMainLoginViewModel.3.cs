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
        /// Loads the user's e-ID certificates, filters and sorts them, and preselects the first.
        /// Returns true only when at least one certificate is valid from the cutoff date onward.
        /// </summary>
        protected async Task<bool> GetCertificatesVNeIDAsync(bool isShowLoading = false)
        {
            // The popup is created only if none is open, so a caller that already shows one keeps
            // it.
            if (isShowLoading == true && WindowsPopupLoading is null)
            {
                WindowsPopupLoading = Helpers.GPAWindowHelper.ShowGPAPopupLoading();
            }

            List<Models.Certificates.GPACertInfoModel> certSmartCA = new List<Models.Certificates.GPACertInfoModel>();
            List<Models.Certificates.GPACertInfoModel>? certSmartCAFinalList = null;

            if (string.IsNullOrEmpty(UsernameInput) == false)
            {
                CertSharedDataModel!.CertCollection = null;

                #region Xác định số hợp động đang có thể ký của user (có gói đơn VNEID_BIZ không)
                API.Response.Normal.Workflow.GPAWorkflowSettingProfileDataResp? workflowSettingProfileResp =
                await API.Workflow.GPAWorkflowAPI.SettingProfile(accountId: Helpers.GPAAccountHelper.GetCurrentAccountId(defaultValueIfException: -1), productId: Helpers.GPAHelper.GetProductIdFromLicense());

                if (workflowSettingProfileResp is not null)
                {
                    if (SharedDataModel is not null && SharedDataModel.CurrentAccount is not null)
                    {
                        // Keeps only quota entries named VNEID_BIZ or VNEID_EDUMED; a null Data
                        // leaves the allow list null.
                        SharedDataModel.CurrentAccount.UserQuotaAllowList = workflowSettingProfileResp.Data?.Where(x => !string.IsNullOrEmpty(x.Name) && (x.Name.Equals("VNEID_BIZ") || x.Name.Equals("VNEID_EDUMED"))).ToList();
                    }
                }
                #endregion

                #region Kiểm tra và lấy certificates VNEID
                API.Response.Normal.VNEID.GPAVNEIDListCertsResp? certVNeIDListResp = await API.VNEID.GPAVNEIDAPI.ListCerts();

                if (certVNeIDListResp is not null && certVNeIDListResp.Data is not null && certVNeIDListResp.Data.Count > 0)
                {
                    CertSharedDataModel!.CertCollection = new X509Certificate2Collection();

                    foreach (Models.Certificates.GPACertInfoModel certInfoModel in certVNeIDListResp.Data)
                    {
                        // Entries without a Base64 value are skipped for the X509 collection but
                        // are still added to certSmartCA below, so they still go through the date
                        // filter.
                        if (string.IsNullOrEmpty(certInfoModel.Base64Value))
                        {
                            continue;
                        }

                        // Throws on malformed Base64 or certificate bytes; nothing here catches
                        // it, so the loading popup would stay open.
                        X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfoModel.Base64Value));

                        CertSharedDataModel!.CertCollection.Add(x509Certificate2);
                    }

                    certSmartCA.AddRange(certVNeIDListResp.Data);
                }
                #endregion
            }

            // Replaces the collection built in the loop above, so the X509 objects added there are
            // discarded; the result comes only from what the helper makes of certSmartCA. With no
            // username, certSmartCA is empty and the helper gets an empty list.
            CertSharedDataModel!.CertCollection = Helpers.GPASignLibHelper.CertificateToX509Certificate2Collection(certSmartCA: certSmartCA);

            // IsLoaded is checked because the popup may already have been closed elsewhere.
            if (isShowLoading == true && WindowsPopupLoading is not null && WindowsPopupLoading.IsLoaded == true)
            {
                WindowsPopupLoading.Close();
            }

            if (certSmartCA is not null && certSmartCA.Count > 0)
            {
                // Certificates whose ValidFrom does not parse, or parses before this UTC cutoff,
                // are dropped. A certificate valid from 23/09/2010 is kept; one valid from
                // 22/09/2010 is not.
                DateTime threshold = new DateTime(2010, 9, 23, 0, 0, 0, DateTimeKind.Utc);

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
                // With nothing fetched, the collection is cleared so the observable list below is
                // built from null rather than from an earlier result.
                CertSharedDataModel!.CertCollection = null;
            }

            // The visible list comes from the whole collection, not from the filtered list, so
            // certificates before the cutoff can still appear; only the preselection and the
            // return value honour the cutoff.
            CertSharedDataModel!.CertObservableCollection = Helpers.GPASignLibHelper.X509Certificate2CollectionToGPACertInfoObservableCollection(x509Certificate2Collection: CertSharedDataModel!.CertCollection);

            // Null when nothing passed the filter, leaving no certificate chosen.
            CertSharedDataModel!.CertFirstChosen = certSmartCAFinalList?.FirstOrDefault();

            // A null list gives a null comparison, which is false, so the method returns true only
            // when at least one certificate passed the filter.
            return certSmartCAFinalList?.Count > 0;
        }

        /// <summary>
        /// Same flow as the e-ID method, but merges SmartCA certificates with the TrustedSIC device
        /// certificates into one list before filtering.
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
                API.Response.Normal.TrustedSIC.GPATrustedSICGetRequestDeviceStatusResp? getRequestDeviceStatusResp = await API.TrustedSIC.GPATrustedSICAPI.GetRequestDeviceStatus();

                if (getRequestDeviceStatusResp is not null && getRequestDeviceStatusResp.Data is not null && getRequestDeviceStatusResp.Data.CertStatus is not null)
                {
                    List<Models.Certificates.GPACertInfoModel>? certStatusList = getRequestDeviceStatusResp.Data.CertStatus;

                    if (certStatusList is not null)
                    {
                        // Created only if the SmartCA step produced none, so the SmartCA
                        // certificates already added are kept.
                        if (CertSharedDataModel!.CertCollection is null)
                        {
                            CertSharedDataModel!.CertCollection = new X509Certificate2Collection();
                        }

                        foreach (Models.Certificates.GPACertInfoModel certInfoModel in certStatusList)
                        {
                            if (string.IsNullOrEmpty(certInfoModel.Base64Value))
                            {
                                continue;
                            }

                            X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfoModel.Base64Value));

                            CertSharedDataModel!.CertCollection.Add(x509Certificate2);
                        }

                        // Both sources feed one list; a certificate returned by both services
                        // appears twice.
                        certSmartCA.AddRange(certStatusList);
                    }
                }
                #endregion
            }

            // Overwrites the merged collection from the loops above, as in the e-ID method.
            CertSharedDataModel!.CertCollection = Helpers.GPASignLibHelper.CertificateToX509Certificate2Collection(certSmartCA: certSmartCA);

            if (isShowLoading == true && WindowsPopupLoading is not null && WindowsPopupLoading.IsLoaded == true)
            {
                WindowsPopupLoading.Close();
            }

            if (certSmartCA is not null && certSmartCA.Count > 0)
            {
                // Same cutoff and ordering as the e-ID method; keep the two in step.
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
                CertSharedDataModel!.CertCollection = null;
            }

            CertSharedDataModel!.CertObservableCollection = Helpers.GPASignLibHelper.X509Certificate2CollectionToGPACertInfoObservableCollection(x509Certificate2Collection: CertSharedDataModel!.CertCollection);

            CertSharedDataModel!.CertFirstChosen = certSmartCAFinalList?.FirstOrDefault();

            return certSmartCAFinalList?.Count > 0;
        }
        #endregion

        #region Receiver
        /// <summary>
        /// async void, so exceptions thrown here are not observed by the sender. Only the
        /// SignupCommand action is handled; other values are ignored.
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

        public void InitializeText()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    #region TextCopyright

                    TextCopyright = Helpers.GPALanguagesHelper.Instance.Text["Copyright"].Replace("{}", DateTime.Now.Year.ToString());
                    OnPropertyChanged(nameof(TextCopyright));

                    #endregion
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #region Events

        #region Event OnLanguageChanged
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                #region Update EnumConverter Gender
                if (SharedAuthDataModel is not null && SharedAuthDataModel.CurrentAccount is not null)
                {
                    // Gender is computed twice, translated and untranslated, so the display text
                    // follows the new language while the raw value stays unchanged.
                    SharedAuthDataModel.CurrentAccount.Gender = Helpers.GPAHelper.ParseGenderByCode(code: SharedKeycloakUserInfo?.GenderCode, checkGenderTranslation: true);
                }

                if (SharedAuthDataModel is not null && SharedAuthDataModel.CurrentAccount is not null)
                {
                    SharedAuthDataModel.CurrentAccount.GenderNoTranslation = Helpers.GPAHelper.ParseGenderByCode(code: SharedKeycloakUserInfo?.GenderCode, checkGenderTranslation: false);
                }
                #endregion

                InitializeText();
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
