/*
 * Backs a dialog that either opens the Windows sign-in options page through the shell or just
 * closes. Both commands end by invoking CloseAction, which whoever shows the dialog must assign
 * first; while it is null, neither command closes anything.
 */
using System;
using System.Diagnostics;
using ValleVia.ViewModels.Bases;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Auth
{
    /// <summary>
    /// View model for the change signin options dialog
    /// </summary>
    public partial class GPAChangeSigninOptionsViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// The ObservableProperty attribute generates a public property with change notification
        /// from this field.
        /// </summary>
        [ObservableProperty] private GPAAuthSharedDataModel _sharedControlAuthhDataModel;
        [ObservableProperty] private GPADialogAuthharedDataModel _dialogAuthSharedDataModel;

        private readonly ILog Logger =
            LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAChangeSigninOptionsViewModel)));

        public Action CloseAction { get; set; }

        /// <summary>
        /// Parameterless constructor needed for WPF
        /// </summary>
        public GPAChangeSigninOptionsViewModel()
        {
        }

        public GPAChangeSigninOptionsViewModel(GPANavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Command to change signin options (Windows Hello)
        /// </summary>
        [RelayCommand]
        public void ChangeSigninOptions()
        {
            try
            {
                // Open Windows settings for sign-in options
                var startInfo = new ProcessStartInfo
                {
                    FileName = "ms-settings:signinoptions",
                    UseShellExecute = true
                };

                // UseShellExecute set to true hands the ms-settings: URI to the shell, which
                // resolves its protocol handler; without it Process.Start would try to run the URI
                // as an executable.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no message.
                Logger.Error(ex);
            }
            finally
            {
                // Runs in finally, so the dialog closes whether or not the settings page opened.
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// Command to cancel the dialog
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public override void Dispose()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.Error(@"DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                // Placed in finally so base cleanup still runs if the try block throws.
                base.Dispose();
            }
        }
    }
}
