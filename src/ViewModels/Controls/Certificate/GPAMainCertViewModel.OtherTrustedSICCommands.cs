/*
 * Commands that put one of the TrustedSIC screens into the certificate area after showing the
 * loading indicator: web view, sign info, sign waiting or sign result. The web view, sign-info and
 * sign-waiting view models are made on first use and reused afterwards, while the result view
 * model is made anew each time. Except for the result, each switch hides the full-screen area and
 * marks the gateway navigation item active. Errors are logged and close the loading indicator.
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
        [RelayCommand]
        private async Task TrustedSIC(object param)
        {
            try
            {
                // The param array holds the portal URL, whether the request came by socket, and
                // the job id. Each value is converted from its string form; for example, a null
                // second or third item gives false and 0.
                object[] values = (object[])param;

                string urlParam = values[0]?.ToString() ?? string.Empty;
                TrustedSICUrl = urlParam;

                bool isReqBySocket = Convert.ToBoolean(values[1]?.ToString());
                long jobId = Convert.ToInt64(values[2]?.ToString());

                // TrustedSICUrl is already stored even when the command stops here for lack of
                // shared data.
                if (SharedDataModel is null) return;

                SharedDataModel.IsReqGetwaySignBySocket = isReqBySocket;
                SharedDataModel.TrustedSICShareDataModel.TrustedSICJobId = jobId;

                if (_navigationService != null && SharedDataModel != null)
                {
                    await GPAHelper.ShowLoadingAsync();

                    if (_trustedSICWebviewVM is null)
                    {
                        // The web view model is made with the first URL only; later calls reuse it
                        // and just update WebUrl.
                        _trustedSICWebviewVM = new GPATrustedSICWebviewViewModel(_navigationService, SharedDataModel, urlParam);
                    }

                    _trustedSICWebviewVM.WebUrl = urlParam;

                    // Clearing CurrentScreenCert first makes the next assignment a change even
                    // when the same cached view model is set again.
                    CurrentScreenCert = null;
                    CurrentScreenCert = _trustedSICWebviewVM;

                    IsShowingFullScreen = false;
                    FullScreenViewModel = null;

                    SetActiveNavigationItem(NavigationViewAction.GETWAY);
                }
            }
            catch (Exception ex)
            {
                // In these commands the loading indicator is closed only on this error path; on
                // success it stays shown for the new screen.
                Logger.Error(ex);
                await GPAHelper.CloseLoadingAsync();
                return;
            }
        }

        [RelayCommand]
        private async Task TrustedSICSignInfo()
        {
            try
            {
                if (_navigationService != null && SharedDataModel != null)
                {
                    await GPAHelper.ShowLoadingAsync();

                    if (_trustedSICSignInfoViewModel is null)
                    {
                        _trustedSICSignInfoViewModel = new GPATrustedSICSignInfoViewModel(_navigationService, SharedDataModel);
                    }

                    CurrentScreenCert = null;
                    CurrentScreenCert = _trustedSICSignInfoViewModel;

                    IsShowingFullScreen = false;
                    FullScreenViewModel = null;

                    SetActiveNavigationItem(NavigationViewAction.GETWAY);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                await GPAHelper.CloseLoadingAsync();
                return;
            }
        }

        [RelayCommand]
        private async Task TrustedSICSignWaiting()
        {
            try
            {
                if (_navigationService != null && SharedDataModel != null)
                {
                    await GPAHelper.ShowLoadingAsync();

                    if (_trustedSICSignWaitingViewModel is null)
                    {
                        _trustedSICSignWaitingViewModel = new GPATrustedSICSignWaitingViewModel(_navigationService, SharedDataModel);
                    }

                    // Logs the guard state before the waiting screen replaces the current one.
                    LogTrustedSICGuardState("OnStartTrustedSignStateChanged TrustedSICSignWaiting()");

                    CurrentScreenCert = null;
                    CurrentScreenCert = _trustedSICSignWaitingViewModel;

                    IsShowingFullScreen = false;
                    FullScreenViewModel = null;

                    SetActiveNavigationItem(NavigationViewAction.GETWAY);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                await GPAHelper.CloseLoadingAsync();
                return;
            }
        }

        [RelayCommand]
        private async Task TrustedSICSignResult(GPATrustedSICSignResultViewModel signResultViewModel)
        {
            try
            {
                if (_navigationService != null && SharedDataModel != null)
                {
                    await GPAHelper.ShowLoadingAsync();

                    // The result view model is rebuilt each time from the passed view model's
                    // SignResultInfoModel. Unlike the other screens, the full-screen area and the
                    // navigation item are left as they are.
                    _trustedSICSignResultViewModel = new GPATrustedSICSignResultViewModel(_navigationService, SharedDataModel, signResultViewModel.SignResultInfoModel);

                    CurrentScreenCert = null;
                    CurrentScreenCert = _trustedSICSignResultViewModel;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                await GPAHelper.CloseLoadingAsync();
                return;
            }
        }
    }
}
