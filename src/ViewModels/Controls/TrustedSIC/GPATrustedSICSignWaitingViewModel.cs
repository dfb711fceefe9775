/*
 * Runs one remote hash signature and shows its outcome. The constructor starts `SighHashAsyn`,
 * which closes the loading indicator and waits five seconds. It then sends the credential,
 * algorithms, SAD and one hash held in the shared `TrustedSICShareDataModel` to the `TrustedSIC`
 * `SignHashAysnc` API. The first returned signature, or an internal error, goes back to the pipe
 * client named by `PipeClientId` and `RequestId`. A result view model carrying the success or
 * failure status is handed to the parent's `TrustedSICSignResultCommand`. `Close` opens a modal
 * confirmation dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.PipeServer.Handle.VCSP;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.Controls.TrustedSIC
{
    public partial class GPATrustedSICSignWaitingViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        // ================================================================================
        // Private Properties
        // ================================================================================

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICSignWaitingViewModel)));

        // = Controls Navigation
        [ObservableProperty]
        private GPANavigationService _navigationService;

        // ================================================================================
        // Public Properties
        // ================================================================================

        // = Published Common

        [ObservableProperty]
        private GPACertSharedDataModel _sharedDataModel = new GPACertSharedDataModel();

        /// <summary>
        /// Signing starts only when this is a `GPAMainCertViewModel`.
        /// </summary>
        [ObservableProperty]
        private object _parentVM;

        // ================================================================================
        // COMMANDS
        // ================================================================================

        [RelayCommand]
        private void Close()
        {
            try
            {
                // Without a navigation service no dialog is shown.
                if (NavigationService == null)
                    return;

                // The dialog title set here is also copied to the window title below.
                GPADialogActionCertSharedDataModel model = new()
                {
                    DialogTitle = "GoPaperless Agent"
                };

                GPAMainDigalogViewModel mainDialogModel = new(model, NavigationService, GPAGUIEnum.DialogAction.NONE);
                mainDialogModel.DialogModelBase.WindowTitle = model.DialogTitle;
                // The dialog is owned by the main window and kept topmost so it stays above the
                // application.
                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogModel,
                    Owner = Application.Current.MainWindow,
                    Topmost = true
                };

                GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                // `CloseAction` lets the confirmation view model close the window, and
                // `OnCloseResult` stores the chosen result in the local captured above.
                mainDialogModel.NavigateToDialog(new General.GPAConfirmViewModel(NavigationService, GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC)
                {
                    CloseAction = () => generalDialog.Close(),
                    OnCloseResult = (r) =>
                    {
                        dialogResultType = r;
                    }
                });

                // Blocks until the confirmation dialog closes.
                generalDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        [RelayCommand]
        private async Task Continue()
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                GPAHelper.ShowHintErrorBaseSystemtray(5000);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }


        // ================================================================================
        // CONSTRUCTOR & INTIALIZE
        // ================================================================================

        public GPATrustedSICSignWaitingViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel, object parentVM)
        {
            NavigationService = navigationService;
            SharedDataModel = sharedDataModel;
            ParentVM =  parentVM ;
            IsActive = true;
            // The call is not awaited, so the constructor returns at the first await inside and
            // the signing continues afterwards.
            SighHashAsyn();

        }

        /// <summary>
        /// Because the method is `async void`, callers cannot await it. Its outcome is delivered
        /// only through the parent's result command in the finally block.
        /// </summary>
        private async void SighHashAsyn()
        {
            // With any other parent nothing is signed, no pipe response is sent and no result view
            // is shown.
            if (ParentVM is not GPAMainCertViewModel mainCertVM)
                return;

            await GPAHelper.CloseLoadingAsync();
            await Task.Delay(5000);

            // These checks sit outside the try block, so a failure here skips both the pipe
            // response and the navigation to the result view.
            ArgumentNullException.ThrowIfNull(NavigationService, nameof(NavigationService));
            ArgumentNullException.ThrowIfNull(SharedDataModel, nameof(SharedDataModel));
            ArgumentNullException.ThrowIfNull(SharedDataModel.TrustedSICShareDataModel, "SharedDataModel.TrustedSICShareDataModel");
            ArgumentNullException.ThrowIfNull(ParentVM, nameof(ParentVM));

            // The result view model is created before the call so that both the success path and
            // the failure path can set its status before it is handed over.
            GPATrustedSICSignResultViewModel trustedSICSignResultVM = new(NavigationService, SharedDataModel, mainCertVM);
          
            try
            {
                // `Hashes` is always a one-element list; a missing hash is sent as an empty
                // string.
                GPATrustedSICSignHashDataResp respSignHash = await GPAAPIManagement.TrustedSIC.Instance.SignHashAysnc(new GPATrustedSICSignHashDataReq
                {
                    CredentialID = SharedDataModel?.TrustedSICShareDataModel.CredentialId,
                    HashAlgorithmOID = SharedDataModel?.TrustedSICShareDataModel.HashAlorithmOID,
                    SignAlgo = SharedDataModel?.TrustedSICShareDataModel?.SignAlorithmOID,
                    SAD = SharedDataModel?.TrustedSICShareDataModel.SAD,
                    Hashes = new List<string> { SharedDataModel?.TrustedSICShareDataModel?.HashDataToBeSign ?? string.Empty }
                }, false);

                ArgumentNullException.ThrowIfNull(respSignHash, nameof(respSignHash));

                // The method throws only when both flags are false. For example, `IsSuccess` false
                // with `IsExpiredRefreshToken` true still goes on to read `Signatures`.
                if (!respSignHash.IsSuccess && !respSignHash.IsExpiredRefreshToken)
                {
                    throw new Exception($"!respSignHash.IsSuccess && !respSignHash.IsExpiredRefreshToken");
                }

                ArgumentNullException.ThrowIfNull(respSignHash.Signatures, "respSignHash.Signatures");
                // Only the first signature is used because one hash was sent; an empty collection
                // makes this indexing throw into the catch below.
                string signature = respSignHash.Signatures[0];
                ArgumentException.ThrowIfNullOrEmpty(signature, nameof(signature));

                trustedSICSignResultVM.IsSignSuccess = true;
                // `COMLETED` equals the default value, so the change hook does not fire; the
                // success text from the constructor's `Initialize` remains.
                trustedSICSignResultVM.SignStatus = GPAGUIEnum.TrustedSICSignStatus.COMLETED;


                if (SharedDataModel != null)
                {
                    if (SharedDataModel.TrustedSICShareDataModel != null)
                    {
                        // The signing time comes from server time, formatted with the full date
                        // pattern and a slash delimiter, and is stored in the shared model.
                        SharedDataModel.TrustedSICShareDataModel.SigningTime = await GPAHelper.GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash); 
                    }
                }

                var pipeClientId = SharedDataModel?.TrustedSICShareDataModel?.PipeClientId;
                // A missing client id is sent as `Guid.Empty`.
                await VcspKspResponseSender.SendSuccessAsync(pipeClientId ?? Guid.Empty,SharedDataModel?.TrustedSICShareDataModel?.RequestId,signature);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                // The catch also covers failures after the success status was set, such as in
                // `SendSuccessAsync`. In that case the status flips to `FAILED` and an error is
                // sent as well.
                trustedSICSignResultVM.IsSignSuccess = false;
                trustedSICSignResultVM.SignStatus = GPAGUIEnum.TrustedSICSignStatus.FAILED;

                var pipeClientId = SharedDataModel?.TrustedSICShareDataModel?.PipeClientId;
                // The error goes out with an empty message and the `INTERNAL_ERROR` code.
                await VcspKspResponseSender.SendErrorAsync(pipeClientId ?? Guid.Empty, SharedDataModel?.TrustedSICShareDataModel?.RequestId, VcspKspErrorCode.INTERNAL_ERROR, "");
            }
            finally
            {
                // Runs for both outcomes, so the parent always receives a result view once the try
                // block has been entered.
                mainCertVM.TrustedSICSignResultCommand.Execute(trustedSICSignResultVM);

            }
        }

        // ================================================================================
        // Methods
        // ================================================================================

        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
               
            }
        }
    }
}
