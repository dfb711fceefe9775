/*
 * View model for a history screen that hosts one of three child views (signing history,
 * certificate history or consumption history) in CurrentScreenCert, each built over the same
 * navigation service and shared data model. The constructor opens the signing history at once and
 * trims the selection cache down to the three saved rows-per-page values. Each command swaps in a
 * fresh child view model, marks its tab flag and loads the child's first page. When an
 * account-switch message arrives, it sets IsShowConsumeHistory on the shared model from the new
 * account's role.
 */
using System;
using System.Threading.Tasks;
using log4net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using ValleVia.Services;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Certificate;
using ValleVia.ViewModels.Bases;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Enums;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPAMainHistoryCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        #region Services properties
        /// <summary>
        /// Handed to every child view model created by the commands; when null, none of the
        /// commands switches screens.
        /// </summary>
        private readonly GPANavigationService? _navigationService;
        #endregion

        #region Loging component
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainHistoryCertViewModel)));
        #endregion

        #region   Observable properties  
        /// <summary>
        /// Shared state given to each child view model, so all three histories read and write the
        /// same object.
        /// </summary>
        [ObservableProperty]
        private GPACertSharedDataModel? _sharedDataModel;
        [ObservableProperty]
        private GPACertSharedDataModel? _sharedDataModelHistorySigned = new();
        [ObservableProperty]
        private GPABaseViewModel? _currentScreenCert;
        /// <summary>
        /// Flags for which history tab is selected; the certificate and consumption commands set
        /// their own flag and clear the other two.
        /// </summary>
        [ObservableProperty]
        private bool? _isNavigatoCertHistory = false;
        [ObservableProperty]
        private bool? _isNavigatoSigningCertHistory = false;
        [ObservableProperty]
        private bool? _isNavigatoConsumeHistory = false;
        #endregion

        #region Constructor  
        public GPAMainHistoryCertViewModel(GPANavigationService navigationService, GPACertSharedDataModel? sharedDataModel)
        {

            try
            {
                // The navigation service and shared model must be assigned before the signing
                // command runs, because SigningHistory does nothing while either is null.
                IsActive = true;
                _navigationService = navigationService;
                // Written to the backing field, so no property-changed notification is raised
                // during construction.
                _sharedDataModel = sharedDataModel;
                // Executing the async command starts the signing history load without awaiting it,
                // so construction may finish before the first page arrives; load errors are caught
                // inside SigningHistory itself.
                SigningHistoryCommand.Execute(null);
                var selectionCacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();
                // Saves the three rows-per-page settings so they survive the Clear below, which
                // wipes every other cached selection. For example, a cache holding
                // HistoryCertRowPerPage = 20 plus other keys ends up holding only the three
                // row-per-page keys, with HistoryCertRowPerPage still 20.
                var rowPerPageHistorySigningService = selectionCacheService?.Get<int>("HistorySigningRowPerPage");
                var rowPerPageCertificateService = selectionCacheService?.Get<int>("HistoryCertRowPerPage");
                var rowPerPageConsumeService = selectionCacheService?.Get<int>("HistoryConsumeRowPerPage");
                selectionCacheService?.Clear();
                // GetValueOrDefault gives 0 only when the cache service itself was null, and then
                // these Set calls are skipped by the null-conditional anyway.
                selectionCacheService?.Set("HistoryCertRowPerPage", rowPerPageCertificateService.GetValueOrDefault());
                selectionCacheService?.Set("HistorySigningRowPerPage", rowPerPageHistorySigningService.GetValueOrDefault());
                selectionCacheService?.Set("HistoryConsumeRowPerPage", rowPerPageConsumeService.GetValueOrDefault());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #region  IRecipient<GPAMessageViewModelService>
        /// <summary>
        /// Handles only SWITCHED_ACCOUNT messages; every other message type falls through to an
        /// empty default and changes nothing.
        /// </summary>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                switch (messageViewModelService.MessageType)
                {
                    case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                        {
                            // A payload that is missing or not an account model leaves
                            // IsShowConsumeHistory as it was.
                            GPAAccountInfoModel? response = messageViewModelService.Payload as GPAAccountInfoModel;
                            if (response != null && response != null)
                            {
                                // Consumption history is shown only for a PERSONAL user or an
                                // ENTERPRISE user whose type is OWNER. A missing role, a missing
                                // enterprise type, any other enterprise type and any other role
                                // all hide it.
                                var userRole = response.UserRole;

                                if (userRole.HasValue)
                                {
                                    switch (userRole.Value)
                                    {
                                        case GPAAuthEnum.UserRole.PERSONAL:
                                            {
                                                if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = true;
                                            }
                                            break;
                                        case GPAAuthEnum.UserRole.ENTERPRISE:
                                            {
                                                var empUserType = response.EnterpriseUserType;
                                                if (empUserType.HasValue)
                                                {
                                                    switch (empUserType.Value)
                                                    {
                                                        case GPAAuthEnum.EnterpriseUserType.OWNER:
                                                            {
                                                                if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = true;
                                                            }
                                                            break;
                                                        default:
                                                            {
                                                                if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = false;
                                                            }
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = false;
                                                }
                                            }
                                            break;
                                        default:
                                            {
                                                if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = false;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    if (SharedDataModel != null) SharedDataModel.IsShowConsumeHistory = false;
                                }
                            }
                        }
                        break;
                    default:
                        {

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // After logging, a GOV_SIGN_ERROR message with an empty object payload is
                // broadcast through the default weak-reference messenger.
                Logger.Error(ex);
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_ERROR, new object()));
            }
        }
        #endregion

        #region Command zone
        /// <summary>
        /// Swaps in a new signing history view model and loads page 1. A failure is logged and
        /// shown as a tray balloon for 5000 ms, so the constructor's call cannot throw from here.
        /// This command sets only the signing flag and does not clear the other two flags.
        /// </summary>
        [RelayCommand]
        public async Task SigningHistory()
        {
            try
            {
                if (_navigationService != null && SharedDataModel != null)
                {
                    IsNavigatoSigningCertHistory = true;
                    // A new child is created on every call, so switching back to a tab reloads it
                    // from page 1 instead of restoring an earlier instance.
                    CurrentScreenCert = new GPASingingHistoryCertViewModel(_navigationService, SharedDataModel);
                    if (CurrentScreenCert is GPASingingHistoryCertViewModel singingHistoryCertVM)
                    {
                        await singingHistoryCertVM.LoadPageAsync(1, null);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadHisotrySignedCertFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            }
        }
        /// <summary>
        /// Selects the certificate tab, clearing the other two flags, then loads the certificate
        /// history's first page. This command has no handler of its own, so an exception from
        /// building or loading the child is left to the command.
        /// </summary>
        [RelayCommand]
        public async Task CertificateHistory()
        {
            if (_navigationService != null && SharedDataModel != null)
            {
                IsNavigatoCertHistory = true;
                IsNavigatoSigningCertHistory = false;
                IsNavigatoConsumeHistory = false;
                CurrentScreenCert = new GPACertificateHistoryCertViewModel(_navigationService, SharedDataModel);
                if (CurrentScreenCert is GPACertificateHistoryCertViewModel certificateHistoryCertVM)
                {
                    await certificateHistoryCertVM.LoadPageAsync(1, null);
                }
            }
        }
        /// <summary>
        /// Selects the consumption tab and loads its first page in the same way as
        /// CertificateHistory, also without a handler of its own.
        /// </summary>
        [RelayCommand]
        public async Task ConsumeHistory()
        {
            if (_navigationService != null && SharedDataModel != null)
            {
                IsNavigatoConsumeHistory = true;
                IsNavigatoCertHistory = false;
                IsNavigatoSigningCertHistory = false;
                CurrentScreenCert = new GPAConsumeHistoryViewModel(_navigationService, SharedDataModel);
                if (CurrentScreenCert is GPAConsumeHistoryViewModel consumeHistoryVM)
                {
                    await consumeHistoryVM.LoadPageAsync(1, null);
                }
            }
        }
        #endregion
    }
}
