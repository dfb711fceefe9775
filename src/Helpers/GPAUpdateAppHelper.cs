/*
 * Checks a remote version file against the running app's version and, when a newer version is
 * listed, either asks the user through a modal update dialog or posts a system notification. It
 * can also launch an installer elevated and exit, or delete a file. A single lazily created
 * instance picks the download base address once, from whether the running version string carries a
 * Beta suffix. Both check methods follow the same path: internet check,
 * ReadVersionFromServerAsync, store NewVersion and CurrentVersion, then CompareVersion. They
 * differ only in what happens when an update is needed. RunInstaller and DeleteDownloadedFile take
 * a path from the caller and work independently of the checks.
 */
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Connection.Normal;
using ValleVia.Enums;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAHelperEnum;
using System.Windows;
using ValleVia.ViewModels.Dialogs.Certificate;

namespace ValleVia.Helpers
{
    public class GPAUpdateAppHelper
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAUpdateAppHelper)));
        private string _url = string.Empty;
        public const string INI_FILE_NAME = "GoPaperlessAgentVersion.ini";
        public const string EXE_FILE_NAME = "GoPaperlessAgentInstaller.exe";
        public string URL => _url ?? string.Empty;


        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even if several threads
        /// reach it first at the same time, so the base address is chosen only once per process.
        /// </summary>
        private static readonly Lazy<GPAUpdateAppHelper> _instance = new(() => new GPAUpdateAppHelper());
        public static GPAUpdateAppHelper Instance => _instance.Value;
        public string CurrentVersion { get; private set; }
        public string NewVersion { get; private set; }
        private GPAUpdateAppHelper()
        {
            // This reads the version with its suffix so a Beta build can be told apart; the check
            // methods read it without the suffix for comparison.
            string currentVersion = GPAAssemblyHelper.GetAppInfoVersion(getWithSuffix: true);
            if (currentVersion.Contains("Beta"))
            {
                _url = "https://download.vendor.example/download/GoPaperlessAgent/Beta/";
            }
            else
            {
                _url = "https://updates.vendor.example/repos/agent/v1/";
            }
        }

        /// <summary>
        /// Returns the trimmed body of the version file under the chosen base address. It returns
        /// an empty string when the address is missing, the request fails or the body is blank, and
        /// callers treat empty as "cannot check".
        /// </summary>
        private async Task<string> ReadVersionFromServerAsync()
        {
            if (string.IsNullOrEmpty(_url))
            {
                Logger.Error("FAIL TO UPDATE APP URL NULL");
                return string.Empty;
            }
            var fullUrlReadIni = _url + INI_FILE_NAME;
            var resp = await GPAConnectionNormal.Instance.GetAsync(fullUrlReadIni);
            if (resp.IsSuccess && !string.IsNullOrWhiteSpace(resp.RawResponse))
            {
                return resp.RawResponse.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares numerically through System.Version, so "1.2.10" counts as newer than "1.2.9"
        /// even though it sorts lower as text. An empty server version yields false, and a string
        /// that Version.Parse rejects throws, which the calling method's catch turns into false.
        /// </summary>
        private bool CompareVersion(string currentVersion, string newVersion)
        {
            if (newVersion.Equals(string.Empty)) return false;

            Version currentVer = Version.Parse(currentVersion);
            Version newVer = Version.Parse(newVersion);

            if (currentVer < newVer)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the full interactive check and returns true only when a newer version exists and
        /// the dialog ends with UPDATING. Every other outcome, including any exception, returns
        /// false and makes the tray's check-update item visible again.
        /// </summary>
        public async Task<bool> CheckForUpdateAsync()
        {
            try
            {
                if ((await GPAHelper.HasInternetAsync(false, 1))==false) return false;
                var versionFormIniServer = await ReadVersionFromServerAsync();
                if (string.IsNullOrEmpty(versionFormIniServer))
                {
                    Logger.Error("FAIL TO UPDATE APP CAUSE CAN'T CHECK NEW VERSION");
                    return false;
                }
                Logger.Debug("CHECK NEW VERSION " + versionFormIniServer);
                // NewVersion and CurrentVersion are set before the comparison, so they reflect the
                // latest check even when no update is needed.
                NewVersion = versionFormIniServer;
                string currentVersion = GPAAssemblyHelper.GetAppInfoVersion();
                Logger.Debug("CURRENT VER " + currentVersion);
                CurrentVersion = currentVersion;
                bool needToUpdate= CompareVersion(currentVersion, versionFormIniServer);
                Logger.Debug($"NEED TO UPDATE {needToUpdate}");
                if (needToUpdate)
                {
                    // Hides the tray's check-update item while the dialog is open; every branch
                    // below except UPDATING shows it again, and so does the catch.
                    GPAMainViewModel.SharedSystemtray?.VisibilityHandleForCheckUpdate(false);
                    GPANavigationService navigationService = new GPANavigationService();

                    GPADialogActionCertSharedDataModel sharedContext = new GPADialogActionCertSharedDataModel
                    {
                        DialogTitle="GoPaperless Agent"
                    };
                    GPAMainDigalogViewModel mainDialogVM = new(sharedContext, navigationService, DialogAction.NONE);
                    mainDialogVM.DialogModelBase.WindowTitle = sharedContext.DialogTitle;
                    GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow
                    };


                    GPAUpdateAppModel updateAppModel = new()
                    {
                        CurrentVersion = currentVersion,
                        NewVersion = versionFormIniServer
                    };

                    // This stays NONE if the dialog closes without the view model reporting a
                    // result, and that case falls to the default branch.
                    DialogResultType? dialogResultType = DialogResultType.NONE;
                    // The callbacks capture generalDialog and the local dialogResultType, so the
                    // view model can close the window and hand its result back into this method.
                    GPAUpdateAppViewModel logoutVM = new GPAUpdateAppViewModel(navigationService, updateAppModel)
                    {
                        CloseAction = () => generalDialog.Close(),
                        OnCloseResult = (r) => dialogResultType = r
                    };
                    mainDialogVM.NavigateToDialog(logoutVM);
                    // ShowDialog blocks here until the window closes, so the switch below sees
                    // whatever OnCloseResult last stored.
                    generalDialog.ShowDialog();
                    switch (dialogResultType)
                    {
                        // UPDATING keeps needToUpdate true and leaves the tray item hidden.
                        case DialogResultType.UPDATING:
                            break;
                        case DialogResultType.CANCEL:
                            GPAMainViewModel.SharedSystemtray?.VisibilityHandleForCheckUpdate(true);
                            needToUpdate = false;
                            break;
                        default:
                            GPAMainViewModel.SharedSystemtray?.VisibilityHandleForCheckUpdate(true);
                            // Besides restoring the tray item, this case brings the main window
                            // back into focus, running on the UI dispatcher.
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                GPAHelper.WindowFocus();
                            });
                            needToUpdate = false;
                            break;
                    }
                }
                return needToUpdate;
            }
            catch (Exception ex)
            {
                GPAMainViewModel.SharedSystemtray?.VisibilityHandleForCheckUpdate(true);
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Silent variant: instead of a dialog it posts an update notification, and with no user
        /// choice involved it returns just the version comparison.
        /// </summary>
        public async Task<bool> CheckForUpdateAsyncWithoutDialog()
        {
            try
            {
                if ((await GPAHelper.HasInternetAsync(false, 1)) == false) return false;
                var versionFormIniServer = await ReadVersionFromServerAsync();
                if (string.IsNullOrEmpty(versionFormIniServer))
                {
                    Logger.Error("FAIL TO UPDATE APP CAUSE CAN'T READ VERSION INI");
                    return false;
                }
                Logger.Debug("INI VER " + versionFormIniServer);
                NewVersion = versionFormIniServer;
                string currentVersion = GPAAssemblyHelper.GetAppInfoVersion();
                Logger.Debug("CURRENT VER " + currentVersion);
                CurrentVersion = currentVersion;
                bool needToUpdate = CompareVersion(currentVersion, versionFormIniServer);
                Logger.Debug($"NEED TO UPDATE {needToUpdate}");
                if (needToUpdate)
                {
                    var serverDt = await GPAHelper.GetServerTimeAndParseGMT7(DateTimePattern.DateMonthYearFull, DateTimeDelimiter.Slash);
                    // Removes the first existing notification with the UpdateHint subtitle before
                    // adding a fresh one, so repeated checks replace the entry instead of stacking
                    // a new one each time.
                    var notifyUpdate = GPANotificationsService.Instance.Notifications.FirstOrDefault(n => n.SubTitleKey.Equals("UpdateHint"));
                    if (notifyUpdate!=null)
                    {
                        GPANotificationsService.Instance.Remove(notifyUpdate);
                    }
                    // Data carries this singleton, whose CurrentVersion and NewVersion were set
                    // just above; the timestamp comes from server time, not the local clock.
                    GPANotificationsService.Instance.Add(new GPANotificationModel
                    {
                        TitleKey = "UpdateAvailableSubTitleWithReplace",
                        SubTitleKey = "UpdateHint",
                        IsNew = true,
                        Type = GPASettingsEnum.NotifiationsType.SYSTEM,
                        Data = Instance,
                        DateTime= serverDt
                    });
                }

                return needToUpdate;
            }
            catch (Exception ex)
            {
                GPAMainViewModel.SharedSystemtray?.VisibilityHandleForCheckUpdate(true);
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Starts filePath with the /install argument and the runas verb, which asks Windows for
        /// elevation. If the start succeeds, it waits briefly and ends this process with exit code
        /// 0, so it does not return. On failure isSuccess stays false and the error is logged.
        /// </summary>
        public void RunInstaller(string filePath, out bool isSuccess)
        {
            isSuccess = false;
            try
            {
                // A missing file throws here and lands in the non-Win32 branch, which only logs
                // the message.
                if (!File.Exists(filePath)) throw new FileNotFoundException(filePath);           

                // Verb only takes effect with UseShellExecute set to true; the working directory
                // is the installer's own folder.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true,        
                    Arguments = "/install",        
                    Verb = "runas",                
                    WorkingDirectory = Path.GetDirectoryName(filePath)
                };

                Process.Start(startInfo);
                // Gives the started process half a second before Environment.Exit ends this one.
                Thread.Sleep(500);
                isSuccess = true;
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Process.Start reports launch failures as Win32Exception, and the native error
                // code selects the log message.
                if (ex is System.ComponentModel.Win32Exception w)
                {
                    switch (w.NativeErrorCode)
                    {
                        // Code 1223 is logged as a user cancel. It is the only case that tells the
                        // rest of the app, by sending NOT_RUN_INSTALLER_UPDATE_APP through the
                        // strong-reference messenger to any registered recipient.
                        case 1223:
                            {
                                Logger.Warn("RUN INSRALLER UPDATE USER CANCEL");
                                StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.NOT_RUN_INSTALLER_UPDATE_APP, new object()));
                                return;
                            }
                        case 5:
                            {
                                Logger.Error("RUN INSRALLER UPDATE ACCESS DENIED");
                                return;
                            }
                        case 2:
                            {
                                Logger.Error("RUN INSRALLER UPDATE INSTALLER NOT FOUND");
                                return;
                            }
                        default:
                            {
                                Logger.Error(ex);
                                return;
                            }
                            
                    } 
                }
                else
                {
                    Logger.Error(ex.Message);                
                }
                     
            }
        }

        /// <summary>
        /// Deletes the file if it exists; any I/O or permission error is logged and swallowed, so
        /// the caller gets no signal of failure.
        /// </summary>
        public void DeleteDownloadedFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error("DELETE FILE ERROR: " + ex.Message);
            }
        }
    }
}
