/*
 * Backs the certificate details screen. RefreshCert clears the shared certificate lists, pulls
 * credentials from the Workflow (VNeID) service and then the TrustedSIC service, and builds one
 * model per certificate. Certificates whose validity starts within the last 24 hours are flagged
 * as new, and the set is registered with the VCSP store. The result is published into the
 * SharedDataModel, sorted newest first, with its first row selected. ActionCert opens the modal
 * add/renew/update dialog, and the other commands show history or a single certificate. An
 * ADDED_CERTIFICATE message makes the screen refresh itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Certificate;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Controls.Certificate
{
    // THÔNG TIN CHỨNG THƯ SỐ
    public partial class GPADetailsCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADetailsCertViewModel)));

        private readonly GPANavigationService _navigationService = new();

        /// <summary>
        /// Parent screen whose navigation flags CertificateHistory switches; it stays null only if
        /// null is injected.
        /// </summary>
        [ObservableProperty]
        private GPAMainCertViewModel _parentVM;

        /// <summary>
        /// Holds the lists and selection bound by the view; the constructor replaces this default
        /// instance with the injected one, so it is shared with other screens.
        /// </summary>
        [ObservableProperty]
        private GPACertSharedDataModel _sharedDataModel = new();

        [ObservableProperty]
        private bool? _isShowMessageRefreshCert = true;

        /// <summary>
        /// The navigation service, shared model and parent are all injected. IsActive is switched
        /// on last, after this state is assigned.
        /// </summary>
        public GPADetailsCertViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel, GPAMainCertViewModel mainCertViewModel)
        {
            _navigationService = navigationService;
            SharedDataModel = sharedDataModel;
            ParentVM = mainCertViewModel;

            GPAZoomBehaviorHelper.MaxScaleReached += OnMaxScaleReached;
            IsActive = true;
        }

        /// <summary>
        /// AllowConcurrentExecutions keeps the command enabled while it runs, so a button press and
        /// a message-triggered refresh can overlap on the same shared lists.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task RefreshCert(bool isShowMsg)
        {
            try
            {
                    // Each early return in this block still reaches the finally block, so
                    // CloseLoadingAsync runs even when the loading overlay was never shown.
                    if (!await GPAHelper.HasInternetAsync(true, 1)) return;

                    await GPAHelper.ShowLoadingAsync();

                    // Reset
                    Dispose();

                    // Both local lists receive the same model instances, so flagging IsNew through
                    // one list is visible through the other.
                    ObservableCollection<GPACertInfoModel> certs = new ObservableCollection<GPACertInfoModel>();
                    ObservableCollection<GPACertInfoModel> filteredCerts = new ObservableCollection<GPACertInfoModel>();

                    // The shared lists were already cleared by Dispose above, so a failed fetch
                    // leaves the screen empty rather than showing stale certificates.
                    GPAWorkflowCredentialsCertDataResp workflowCredentials = await Workflow.Instance.GetCredentialListAsync(true);
                    if (!workflowCredentials.IsSuccess)
                    {
                        if (!workflowCredentials.IsExpiredRefreshToken)
                        {
                            // Thông báo có lỗi từ hệ thống
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
                        }
                        return;
                    }

                    // Entries without certificate text are skipped; every other entry is parsed
                    // into a helper that reads the serial number, issuer and subject CN, and
                    // validity fields.
                    foreach (GPAWorkflowCredentialsCerrtDataObj credentialsCertData in workflowCredentials.CredentialIDs)
                    {
                        if (string.IsNullOrEmpty(credentialsCertData.Cert)) continue;

                        GPACertificateHelper certificateHelper = new GPACertificateHelper(credentialsCertData.Cert);

                        // The VNeID issuer DN comes from the response's Issuer object, with an
                        // empty string for each part when it is missing.
                        GPACertInfoModel cert = new GPACertInfoModel
                        {
                            CredentialId = credentialsCertData.CredentialId,
                            CertData = credentialsCertData.Cert,
                            SerialNumber = certificateHelper.SerialNumber?.ToUpper() ?? string.Empty,

                            IssuerBy = certificateHelper.GetIssuerField("CN"),
                            IssuedTo = certificateHelper.GetSubjectField("CN"),
                            ValidFrom = certificateHelper.GetCertificateInfo()["NotBefore"],
                            ValidTo = certificateHelper.GetCertificateInfo()["NotAfter"],
                            Subject = certificateHelper.GetCertificateInfo()["Subject"],
                            Version = certificateHelper.GetCertificateInfo()["Version"],
                            IssuerDN = new VCSP.VcspUtils.IssuerDN
                            {
                                C = credentialsCertData.Issuer?.C ?? string.Empty,
                                O = credentialsCertData.Issuer?.O ?? string.Empty,
                                CN = credentialsCertData.Issuer?.CN ?? string.Empty
                            },

                            IsNew = false,
                            Type = GPAMVVMEnum.CertificateType.VNeID
                        };


                        filteredCerts.Add(cert);
                        certs.Add(cert);
                    }

                    // Server time is preferred; local time is used only when the server call
                    // returns an empty string.
                    DateTime? now = DateTime.Now;
                    string dtNowStrServer = await GPAHelper.GetServerTimeAndParseGMT7();
                    if (!string.IsNullOrEmpty(dtNowStrServer))
                    {
                        now = GPADateTimeHelper.Parse(dtNowStrServer);
                    }
                    // Example: if now is 10:00, the threshold is 10:00 on the previous day, so a
                    // certificate valid from 23 hours earlier is marked new and one from 25 hours
                    // earlier is not.
                    var threshold = now.Value.AddHours(-24);

                    // check nếu có thông tin trả về
                    var newCertsVNeID = filteredCerts.Where(c =>
                    {
                        var cd = GPADateTimeHelper.Parse(c.ValidFrom);
                        return cd >= threshold;
                    }).ToList();
                    foreach (GPACertInfoModel cert in newCertsVNeID)
                    {
                        cert.IsNew = true;
                    }

                    // TRUSTED SIC
                    GPATrustedSICGetCredentialsDataResp trustedSICCredentials = await API.GPAAPIManagement.TrustedSIC.Instance.GetCredentialsAysnc(false);
                    // A TrustedSIC failure returns before anything is published, so the VNeID
                    // certificates built above are dropped as well.
                    if (!trustedSICCredentials.IsSuccess)
                    {
                        if (!trustedSICCredentials.IsExpiredRefreshToken)
                        {
                            // Thông báo có lỗi từ hệ thống
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
                        }
                        return;
                    }

                    // An empty or null TrustedSIC list skips straight to publishing the VNeID
                    // results.
                    if (trustedSICCredentials.CredentialInfos != null && trustedSICCredentials.CredentialInfos.Count > 0)
                    {
                        foreach (GPATrustedSICCredentialInfoDataObj credentialsCerrtData in trustedSICCredentials.CredentialInfos)
                        {
                            // Only the first certificate in each TrustedSIC chain is used; entries
                            // whose chain is null or empty are skipped.
                            if (string.IsNullOrEmpty(credentialsCerrtData.Cert?.Certificates?.FirstOrDefault() ?? string.Empty)) continue;

                            GPACertificateHelper certificateHelper = new GPACertificateHelper(credentialsCerrtData.Cert?.Certificates?[0]);

                            GPACertInfoModel cert = new GPACertInfoModel
                            {
                                CredentialId = credentialsCerrtData.CredentialID,
                                CertData = credentialsCerrtData.Cert?.Certificates?[0],
                                SerialNumber = certificateHelper.SerialNumber?.ToUpper() ?? string.Empty,

                                IssuerBy = certificateHelper.GetIssuerField("CN"),
                                IssuedTo = certificateHelper.GetSubjectField("CN"),
                                ValidFrom = certificateHelper.GetCertificateInfo()["NotBefore"],
                                ValidTo = certificateHelper.GetCertificateInfo()["NotAfter"],
                                Subject = certificateHelper.GetCertificateInfo()["Subject"],
                                Version = certificateHelper.GetCertificateInfo()["Version"],
                                IssuerDN = new VCSP.VcspUtils.IssuerDN
                                {
                                    C = certificateHelper.GetIssuerField("C") ?? string.Empty,
                                    O = certificateHelper.GetIssuerField("O") ?? string.Empty,
                                    CN = certificateHelper.GetIssuerField("CN") ?? string.Empty,
                                },

                                IsNew = false,
                                Type = GPAMVVMEnum.CertificateType.TRUSTED_SIC
                            };


                            filteredCerts.Add(cert);
                            certs.Add(cert);
                        }

                        // Time is fetched again and the filter runs over the whole list, VNeID
                        // entries included. IsNew is only ever set to true here, so earlier flags
                        // are kept.
                        now = DateTime.Now;
                        dtNowStrServer = await GPAHelper.GetServerTimeAndParseGMT7();
                        if (!string.IsNullOrEmpty(dtNowStrServer))
                        {
                            now = GPADateTimeHelper.Parse(dtNowStrServer);
                        }
                        threshold = now.Value.AddHours(-24);

                        // check nếu có thông tin trả về
                        var newCertsTrustedSIC = filteredCerts.Where(c =>
                        {
                            var cd = GPADateTimeHelper.Parse(c.ValidFrom);
                            return cd >= threshold;
                        }).ToList();
                        foreach (GPACertInfoModel cert in newCertsTrustedSIC)
                        {
                            cert.IsNew = true;
                        }
                    }

                    GPACertSharedDataModel newData = new GPACertSharedDataModel
                    {
                        Certificates = certs,
                        FilteredCertificates = filteredCerts
                    };

                    // With no saved storage configuration, the certificates are registered with
                    // the default store; otherwise the configured storage list is passed along.
                    var vcspConfig = GPAVCSPHelper.Instance.LoadConfig();
                    if (vcspConfig == null || vcspConfig.certStorage == null || vcspConfig.certStorage.Count == 0)
                    {
                        GPAVCSPHelper.Instance.RegisterCertToStore(certs.ToList());
                    }
                    else
                    {
                        GPAVCSPHelper.Instance.RegisterCertToStore(certs.ToList(), vcspConfig.certStorage);
                    }

                    if (newData != null && SharedDataModel != null)
                    {
                        SharedDataModel.OwnerName = newData.OwnerName;
                        // A new collection is assigned, not the local one, and ApplyFilter is then
                        // relied on to rebuild FilteredCertificates from it.
                        SharedDataModel.Certificates = new ObservableCollection<GPACertInfoModel>(newData.Certificates);
                        SharedDataModel.ApplyFilter();
                        var view = CollectionViewSource.GetDefaultView(SharedDataModel.FilteredCertificates);
                        view.SortDescriptions.Clear();
                        // Sorting by IsNew descending puts new certificates (true) first; ties are
                        // ordered by ValidFrom descending.
                        view.SortDescriptions.Add(
                            new SortDescription(nameof(GPACertInfoModel.IsNew), ListSortDirection.Descending));
                        view.SortDescriptions.Add(
                            new SortDescription(nameof(GPACertInfoModel.ValidFrom), ListSortDirection.Descending));
                        view.Refresh();

                        // The first row of the sorted view becomes the selection, or null when
                        // there are no certificates.
                        SharedDataModel.SelectedCertificate = view.Cast<GPACertInfoModel>().FirstOrDefault();
                    }
            }
            catch (Exception ex)
            {
                // Any exception during fetch, parsing or publishing is logged and shown as a
                // generic system-error hint.
                Logger.Error("REFRESH ACTION_CERTIFICATE FAILED", ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// An empty action name falls back to the ADD description. The dialog is shown modally, so
        /// this task only finishes, and the loading overlay only closes, after the dialog is
        /// dismissed.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task ActionCert(string actionNameInput)
        {
            try
            {
                // Without a navigation service neither the dialog view model nor the action view
                // model can be built.
                if (_navigationService is null) return;

                Logger.Debug($"[ActionCert] RECEIVED {actionNameInput}");

                //refresh lại dialog
                GPADialogActionCertSharedDataModel sharedContext = new()
                {
                    BankInfo = GPALanguagesHelper.Instance.BankInformations,
                    PayMethodInfo = GPALanguagesHelper.Instance.PaymentMethods,
                    ActionName = string.IsNullOrEmpty(actionNameInput) ? CertificateAction.ADD.GetDescription() : actionNameInput,
                };

                // The host dialog is created before the switch so that its title text can be
                // copied into the shared context afterwards.
                GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(sharedContext, _navigationService, DialogAction.RIGISTER_CERTIFICATE);
                GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = Application.Current.MainWindow,
                };

                // Parsing ignores case. A name that matches no member yields the enum's zero
                // value, which then follows whichever case handles that value.
                CertificateAction actionEnum = Enum.TryParse(sharedContext.ActionName, true, out CertificateAction action) ? action : default;

                // Only ADD needs extra data; RENEW and UPDATE open the dialog with the context as
                // built above.
                switch (actionEnum)
                {
                    case CertificateAction.ADD:
                        await GPAHelper.ShowLoadingAsync();

                        GPAWorkflowCertificateProfileDataResp certificateProfileDataResp = await Workflow.Instance.GetCertificateProfileListAsync();
                        if (!certificateProfileDataResp.IsSuccess)
                        {
                            // When the internet is down, the dialog is not opened and no hint is
                            // shown here.
                            if (certificateProfileDataResp.IsDisconnectedInternet)
                            {
                                return;
                            }
                            else
                            {
                                // When the refresh token has expired, no hint is shown and
                                // execution falls through, so the dialog still opens with whatever
                                // profiles the response holds.
                                if (!certificateProfileDataResp.IsExpiredRefreshToken)
                                {
                                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadCertProfilesFailed"]);
                                    return;
                                }
                            }
                        }

                        // The first profile and its issuing provider are preselected; with a null
                        // list, both selections stay null.
                        sharedContext.CertificateProfiles = certificateProfileDataResp.CertProfiles;
                        sharedContext.SelectedCertificatePackage = certificateProfileDataResp.CertProfiles?.FirstOrDefault();
                        sharedContext.SelectedCertificateProvider = certificateProfileDataResp.CertProfiles?.FirstOrDefault()?.IssuingProvider;
                        break;
                    case CertificateAction.RENEW:
                        break;
                    case CertificateAction.UPDATE:
                        break;
                }

                sharedContext.DialogTitle = generalDialog.TextBlockTitle.Text;
                // CloseAction lets the inner view model close its host window without holding a
                // reference to it.
                GPAActionCertViewModel addCertViewModel = new GPAActionCertViewModel(_navigationService, sharedContext)
                {
                    CloseAction = () => generalDialog.Close(),
                };

                // The action view model is placed in the main dialog view model before ShowDialog,
                // so the dialog opens on that page.
                mainDialogVM.NavigateToDialog(addCertViewModel);

                generalDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Clears every other navigation flag on the parent so only the history item is
        /// highlighted, then runs the parent's navigation command.
        /// </summary>
        [RelayCommand]
        public void CertificateHistory()
        {
            if (ParentVM != null)
            {
                ParentVM.IsActiveNaviItemHistory = true;
                ParentVM.IsActiveNaviItemCert = false;
                ParentVM.IsActiveNaviItemNotify = false;
                ParentVM.IsActiveNaviItemGetway = false;
                ParentVM.IsActiveNaviItemTrustedSIC = false;

                // Passes null because the parent command is called without a parameter here.
                ParentVM.NavigateHistoryCertCommand.Execute(null);
            }
        }

        /// <summary>
        /// Opens the selected certificate from its base64 text; with no selection or empty data
        /// nothing happens.
        /// </summary>
        [RelayCommand]
        public void DetailCertificate()
        {
            try
            {
                if (SharedDataModel != null)
                {
                    string certContent = SharedDataModel.SelectedCertificate?.CertData;
                    if (!string.IsNullOrEmpty(certContent))
                    {
                        GPAHelper.ShowCertFromBase64(certContent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here, with no system-tray hint, unlike the other
                // commands.
                Logger.Error(ex);
            }
        }


        /// <summary>
        /// Used by RefreshCert as a reset, so it must leave the shared model usable: it empties the
        /// lists but keeps their instances and the model itself.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                SharedDataModel?.Certificates?.Clear();
                SharedDataModel?.FilteredCertificates?.Clear();
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                // The base disposal runs even when clearing throws.
                base.Dispose();
            }
        }

        private void OnMaxScaleReached(object sender, double scale)
        {
        }

        /// <summary>
        /// Only ADDED_CERTIFICATE is handled; every other message type is ignored.
        /// </summary>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
                case GPAMVVMEnum.MessageType.ADDED_CERTIFICATE:
                    // Execute starts the asynchronous refresh without awaiting it, so Receive
                    // returns before the new list is loaded.
                    RefreshCertCommand.Execute(false);
                    break;
            }
        }
    }
}
