/*
 * Loads the user's remote signing credentials, turns each one into a certificate model, and raises
 * expiry notifications against server time. Certificates valid from within the last 24 hours are
 * flagged as new. The models are then merged into the shared certificate model and registered with
 * the VCSP certificate store. The method returns false when the fetch fails or any step throws. It
 * returns true after a successful load, including when the service returns no credentials.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.VCSP;
using ValleVia.ViewModels.Bases;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAMVVMEnum;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        /// <summary>
        /// The result tells callers whether the load succeeded, not whether any certificate was
        /// found. An empty credential list still yields true, and the shared model and store are
        /// left untouched in that case.
        /// </summary>
        public async Task<bool> GetCertAysnc(bool isShowLoading = false)
        {
            try
            {
                // The shared notification collection is created here if missing, before any expiry
                // notification below is added.
                if (AppModelBase.Notifications == null)
                {
                    AppModelBase.Notifications = new System.Collections.ObjectModel.ObservableCollection<GPANotificationModel>();
                }

                // isShowLoading is passed straight to the API call. The response's IsSuccess and
                // IsExpiredRefreshToken flags decide the failure path.
                var data = await ValleVia.API.GPAAPIManagement.TrustedSIC.Instance.GetCredentialsAysnc(isShowLoading);
                if (!data.IsSuccess)
                {
                    // A failure caused by an expired refresh token shows no tray hint. Every other
                    // failure shows the load-failed hint for 5000 ms. Both return false.
                    if (!data.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoginLoadCertTrustedSICFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    }
                    return false;
                }
                else
                {
                    if (data.CredentialInfos == null || data.CredentialInfos.Count == 0)
                    {
                        Logger.Warn("GET LIST CERT IS EMPTY");
                        return true;
                    }
                    else
                    {
                        // Both collections receive the same model instances, so setting IsNew
                        // later changes the item seen through either collection.
                        ObservableCollection<GPACertInfoModel> certificates = new ObservableCollection<GPACertInfoModel>();
                        ObservableCollection<GPACertInfoModel> filteredCertificates = new ObservableCollection<GPACertInfoModel>();
                        // Server time is fetched once for the whole loop. If it comes back empty,
                        // no expiry notifications are raised, but the certificates are still
                        // collected.
                        string serverDateTime = await GPAHelper.GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                        if (!string.IsNullOrEmpty(serverDateTime))
                        {
                            Logger.Debug($"SERVER DT CHECK EXP CERT {serverDateTime}");
                        }

                        foreach (var item in data.CredentialInfos)
                        {
                            // Credentials whose first certificate is missing or empty are skipped,
                            // an empty Certificates array too.
                            if (string.IsNullOrEmpty(item.Cert?.Certificates?.FirstOrDefault() ?? string.Empty)) continue;
                            // Only the first certificate of each credential is parsed.
                            // GetCertificateInfo is called once per field, so it is evaluated four
                            // times per credential.
                            GPACertificateHelper GPACertificateHelper = new GPACertificateHelper(item.Cert?.Certificates?[0]);
                            var tmpCertModel = new GPACertInfoModel
                            {
                                CredentialId = item.CredentialID,
                                CertData = item.Cert?.Certificates?[0],
                                SerialNumber = GPACertificateHelper.SerialNumber?.ToUpper() ?? string.Empty,
                                IssuerBy = GPACertificateHelper.GetIssuerField("CN"),
                                IssuedTo = GPACertificateHelper.GetSubjectField("CN"),
                                ValidFrom = GPACertificateHelper.GetCertificateInfo()["NotBefore"],
                                ValidTo = GPACertificateHelper.GetCertificateInfo()["NotAfter"],
                                Subject = GPACertificateHelper.GetCertificateInfo()["Subject"],
                                Version = GPACertificateHelper.GetCertificateInfo()["Version"],
                                IssuerDN = new VcspUtils.IssuerDN() { C = GPACertificateHelper.GetIssuerField("C") ?? string.Empty, O = GPACertificateHelper.GetIssuerField("O") ?? string.Empty, CN = GPACertificateHelper.GetIssuerField("CN") ?? string.Empty },
                                IsNew = false,
                                Type = CertificateType.TRUSTED_SIC
                            };

                            if (!string.IsNullOrEmpty(serverDateTime))
                            {
                                // The 30 is the warning window in days. An expired certificate
                                // gets the expired notification. One that falls inside the window
                                // gets the will-expire notification. Any other certificate gets no
                                // notification.
                                var checkResult = GPADateTimeHelper.CheckRemainingDays(serverDateTime, tmpCertModel.ValidTo, 30, GPAHelperEnum.DateTimeDelimiter.Slash);
                                if (checkResult.IsExpired)
                                {
                                    GPANotificationsService.Instance.Add(new GPANotificationModel()
                                    {
                                        TitleKey = "NotificationsCertExpiredTitle",
                                        SubTitleKey = "NotificationsCertExpiredSubTitle",
                                        DateTime = serverDateTime,
                                        Data = tmpCertModel,
                                        IsNew = true,
                                        Type = GPASettingsEnum.NotifiationsType.CERTIFICATE,
                                    });
                                }
                                else if (checkResult.IsWithinCheckDays)
                                {
                                    GPANotificationsService.Instance.Add(new GPANotificationModel()
                                    {
                                        TitleKey = "NotificationsCertWillExpiredTitle",
                                        SubTitleKey = "NotificationsCertWillExpiredSubTitle",
                                        DateTime = serverDateTime,
                                        Data = tmpCertModel,
                                        IsNew = true,
                                        Type = GPASettingsEnum.NotifiationsType.CERTIFICATE
                                    });
                                }
                            }

                            // Each credential that passed the empty-certificate check is kept in
                            // both lists, whatever its expiry state.
                            filteredCertificates.Add(tmpCertModel);
                            certificates.Add(tmpCertModel);
                        }

                        // The local clock is the fallback reference time. A second server-time
                        // call replaces it when that call returns a non-empty string.
                        DateTime? localDt = DateTime.Now;
                        string localDtString = await GPAHelper.GetServerTimeAndParseGMT7(
                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                            GPAHelperEnum.DateTimeDelimiter.Slash);
                        if (!string.IsNullOrEmpty(localDtString))
                        {
                            localDt = GPADateTimeHelper.Parse(
                                localDtString,
                                GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                GPAHelperEnum.DateTimeDelimiter.Slash);
                        }

                        // For example, with a reference time of 08:00, the threshold is 08:00 the
                        // previous day. A certificate valid from 09:00 the previous day counts as
                        // new, while one valid from 07:00 does not. A ValidFrom that fails to
                        // parse also counts as new. A certificate with a null IssuedTo is never
                        // marked.
                        DateTime threshold = localDt.Value.AddHours(-24);
                        var newOnes = filteredCertificates
                                                .Where(cert => cert.IssuedTo != null
                                                      && (GPADateTimeHelper.Parse(
                                                            cert.ValidFrom,
                                                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                                            GPAHelperEnum.DateTimeDelimiter.Slash) == null
                                                          || GPADateTimeHelper.Parse(
                                                            cert.ValidFrom,
                                                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                                            GPAHelperEnum.DateTimeDelimiter.Slash).Value >= threshold))
                                                .ToList();
                        foreach (var cert in newOnes)
                        {
                            // Every model starts with IsNew false in the loop, so after this step
                            // only the certificates selected above are flagged.
                            cert.IsNew = true;
                        }

                        // Check cert list app
                        if (CertSharedDataModel?.Certificates == null || CertSharedDataModel?.Certificates.Count == 0)
                        {
                            // When the shared list is null or empty, the local collection instance
                            // itself becomes the shared list. When it already has items, the new
                            // models are appended with AddRange instead. If CertSharedDataModel is
                            // null, nothing is stored.
                            if (CertSharedDataModel != null)
                            {
                                CertSharedDataModel.Certificates = certificates;
                            }
                        }
                        else
                        {
                            CertSharedDataModel?.Certificates.AddRange(certificates);
                        }

                        // This follows the same rule as Certificates. Certificates and
                        // FilteredCertificates end up as separate collections holding the same
                        // model instances.
                        if (CertSharedDataModel?.FilteredCertificates == null || CertSharedDataModel.FilteredCertificates.Count == 0)
                        {
                            if (CertSharedDataModel != null)
                            {
                                CertSharedDataModel.FilteredCertificates = filteredCertificates;
                            }
                        }
                        else
                        {
                            CertSharedDataModel?.FilteredCertificates.AddRange(filteredCertificates);
                        }

                        // When the config is missing or has no certStorage entries, null is passed
                        // as the existing storage. Otherwise the configured storage is passed with
                        // the new certificates.
                        var vcspConfig = GPAVCSPHelper.Instance.LoadConfig();
                        if (vcspConfig == null || vcspConfig.certStorage == null || vcspConfig.certStorage.Count == 0)
                        {
                            GPAVCSPHelper.Instance.RegisterCertToStore(certificates.ToList(), null);
                        }
                        else
                        {
                            GPAVCSPHelper.Instance.RegisterCertToStore(certificates.ToList(), vcspConfig.certStorage);
                        }

                        // This point is reached only after the shared model update and store
                        // registration have run without throwing.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the fetch, parsing, time handling or store registration ends
                // up here. It is logged, the generic system-error hint is shown for 5000 ms, and
                // the method returns false.
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                return false;
            }
        }
    }
}
