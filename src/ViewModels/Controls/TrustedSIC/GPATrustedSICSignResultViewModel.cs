/*
 * Shows the outcome of a trusted signing step. `SignStatus` decides two values: `SignStatusTitle`,
 * a localized success or failure message, and `IsSignSuccess`. They are computed once in
 * `Initialize`, which runs at construction and again whenever the language or theme changes. They
 * are recomputed by the generated `OnSignStatusChanged` hook whenever another view model assigns a
 * new status. `Close` is the only exit: it moves the shared trusted state back to
 * `WEBVIEW_MANAGEMENT` and runs the parent's `TrustedSICCommand`, but only when the parent is a
 * `GPAMainCertViewModel`.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using log4net;
using System;

namespace ValleVia.ViewModels.Controls.TrustedSIC
{
    public partial class GPATrustedSICSignResultViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        // ================================================================================
        // Private Properties
        // ================================================================================

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICSignResultViewModel)));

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
        /// Typed as `object`; `Close` acts only when this holds a `GPAMainCertViewModel`.
        /// </summary>
        [ObservableProperty]
        private object _parentVM;

        /// <summary>
        /// Starts as `COMLETED`, so a new instance shows the success text until a caller assigns a
        /// different status.
        /// </summary>
        [ObservableProperty]
        private GPAGUIEnum.TrustedSICSignStatus _signStatus = GPAGUIEnum.TrustedSICSignStatus.COMLETED;

        [ObservableProperty]
        private string _signStatusTitle;

        /// <summary>
        /// Set to true only for `COMLETED` and to false for every other status, by both
        /// `Initialize` and `OnSignStatusChanged`.
        /// </summary>
        [ObservableProperty]
        private bool? _isSignSuccess = true;


        // ================================================================================
        // COMMANDS
        // ================================================================================

        [RelayCommand]
        private void Close()
        {
            try
            {
                // Without a navigation service the command returns before logging or touching
                // shared state.
                if (NavigationService == null)
                    return;

                Logger.Warn($"TRUSTED CLOSE RESULT SIGN {ParentVM?.GetType().Name}");
                // Parents of any other type are logged above and otherwise ignored.
                if (ParentVM is GPAMainCertViewModel mainCertVM)
                {
                    // The state is written before the parent's command runs, so
                    // `WEBVIEW_MANAGEMENT` is already in place when that command executes.
                    if (SharedDataModel?.TrustedSICShareDataModel != null)
                        SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT;
                    // The parameter is a one-element array whose single element is null.
                    mainCertVM.TrustedSICCommand.Execute(new object[1]);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and not rethrown to the command caller.
                Logger.Error(ex);
            }
        }


        [RelayCommand]
        private void Continue()
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        // ================================================================================
        // CONSTRUCTOR & INTIALIZE
        // ================================================================================

        public GPATrustedSICSignResultViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel, object parentVM)
        {
            NavigationService = navigationService;
            SharedDataModel = sharedDataModel;
            ParentVM =  parentVM;
            IsActive = true;

            // Runs with the default `COMLETED` status, so the title starts as the success message.
            Initialize();

            // Both subscriptions call `Initialize` again, so the title is re-read from the
            // language table for the current status.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;

        }

        private void Initialize()
        {
            try
            {
                // Same mapping as `OnSignStatusChanged`; for example, `FAILED` takes the default
                // branch, giving the `MsgBoxSignFailed` text and `IsSignSuccess` false.
                switch (SignStatus)
                {
                    case GPAGUIEnum.TrustedSICSignStatus.COMLETED:
                        SignStatusTitle = GPALanguagesHelper.Instance.Text["MsgBoxSignSuccess"];
                        IsSignSuccess = true;
                        break;
                    default:
                        SignStatusTitle = GPALanguagesHelper.Instance.Text["MsgBoxSignFailed"];
                        IsSignSuccess = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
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


        // ================================================================================
        // EVENTS
        // ================================================================================

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Calls `Initialize` without its own try block; `Initialize` catches and logs its own
        /// exceptions.
        /// </summary>
        private void OnThemeKindChanged(GPAGUIEnum.ThemeKind theme)
        {
            Initialize();
        }

        /// <summary>
        /// The `ObservableProperty` generator calls this only after `SignStatus` changes value.
        /// Assigning `COMLETED` to a fresh instance therefore skips this hook, but `Initialize` has
        /// already set the success values.
        /// </summary>
        partial void OnSignStatusChanged(GPAGUIEnum.TrustedSICSignStatus value)
        {
            switch (value)
            {
                case GPAGUIEnum.TrustedSICSignStatus.COMLETED:
                    IsSignSuccess = true;
                    SignStatusTitle = GPALanguagesHelper.Instance.Text["MsgBoxSignSuccess"];
                    break;
                default:
                    IsSignSuccess = false;
                    SignStatusTitle = GPALanguagesHelper.Instance.Text["MsgBoxSignFailed"];
                    break;
            }
        }

    }
}
