/*
 * Backs a system tray balloon notification whose icon type, title, message, display time and tag
 * are bindable. Its OpenFolder command passes the stored path to the visual helper's
 * folder-opening call and then runs the caller-supplied CloseAction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Windows;

namespace ValleVia.Models.Windows
{
    public partial class GPASystemTrayDataModel : ObservableObject
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASystemTrayDataModel)));

        public const string TAG_OPEN_FOLDER = "OpenFolder";

        /// <summary>
        /// The owner assigns this; it runs only after the folder call returns without throwing.
        /// </summary>
        public Action? CloseAction { get; set; }

        [ObservableProperty]
        private BalloonIcon _balloonType = BalloonIcon.Info;

        [ObservableProperty]
        private string? _balloonTitle = "GoPaperless Agent";

        [ObservableProperty]
        private string? _balloonMessage;

        [ObservableProperty]
        private int? _balloonWaitTime = 5000; // 5000 ms

        [ObservableProperty]
        private string? _tagBalloon;

        [ObservableProperty]
        private string? _pathToOpenfolder;

        /// <summary>
        /// The toolkit generates an OpenFolderCommand property from this method for binding.
        /// </summary>
        [RelayCommand]
        public void OpenFolder()
        {
            try
            {
                // A null or empty path is logged, and the method returns without invoking
                // CloseAction.
                if (string.IsNullOrEmpty(PathToOpenfolder))
                {
                    Logger.Error("PATH TO OPEN FOLDER IS NULL");
                    return;
                }

                GPAVisualHelper.OpenFolderAndSelectFile(PathToOpenfolder);

                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so CloseAction is skipped and the command
                // never throws to its caller.
                Logger.Error(ex); 
            }
        }
    }
}
