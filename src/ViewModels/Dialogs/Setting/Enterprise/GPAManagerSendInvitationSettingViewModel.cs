/*
 * Backs a dialog that collects a full name and an email for an enterprise invitation. Editing
 * either field marks it as touched, refreshes IsCanSendInvitation and clears any shown error.
 * GetErrors hides validation errors for untouched fields unless ForceValidateAll is set.
 * Confirming closes the dialog through CloseAction, then broadcasts the enterprise send-invitation
 * message on the default WeakReferenceMessenger with this instance as its payload. Exceptions are
 * logged and shown as an error hint in the system tray.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections;
using System.Linq;

namespace ValleVia.ViewModels.Dialogs.Setting.Enterprise {
    public partial class GPAManagerSendInvitationSettingViewModel : GPABaseDialogViewModel {
        private readonly GPANavigationService _navigationService;
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerSendInvitationSettingViewModel)));

        [ObservableProperty]
        private string _fullName;
        /// <summary>
        /// Set by the change hooks; until then GetErrors reports nothing for the field, so an
        /// untouched empty form shows no errors.
        /// </summary>
        private bool _fullNameTouched;

        [ObservableProperty]
        private string _email;
        private bool _emailTouched;

        [ObservableProperty]
        private bool _isShowError = false;

        [ObservableProperty]
        private string _errorMessage;

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        public bool IsValidEmail => !string.IsNullOrEmpty(Email) && GPAHelper.ValidateEmail(Email);

        public bool ForceValidateAll { get; set; }

        public Action? CloseAction { get; set; }

        /// <summary>
        /// Depends only on Email, which must be non-empty and pass GPAHelper.ValidateEmail;
        /// FullName does not affect whether sending is allowed.
        /// </summary>
        public bool IsCanSendInvitation => IsValidEmail;

        /// <summary>
        /// Returns an empty sequence for FullName or Email while that field is untouched and
        /// ForceValidateAll is false; every other case defers to the base validation.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName) {
            if (propertyName == nameof(FullName) && !_fullNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            if (propertyName == nameof(Email) && !_emailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            return base.GetErrors(propertyName);
        }

        public GPAManagerSendInvitationSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel settingSharedDataModel) {
            _navigationService = navigationService;
            SettingSharedDataModel = settingSharedDataModel;
        }

        [RelayCommand]
        public void SendInvitationConfirm() {
            try {
                IsShowError = false;
                ErrorMessage = string.Empty;
                // If CloseAction is unset, the dialog stays open but the message is still sent.
                CloseAction?.Invoke();
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTEPRISE_SEND_INVITATION, this));
            } catch (Exception ex) {
                Logger.Error(ex);
                // A missing language entry falls back to empty text; the hint stays up for 5000
                // ms.
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"] ?? "", BalloonIcon.Error, 5000);
                CloseAction?.Invoke();
            }
        }

        [RelayCommand]
        public void Cancel() {
            CloseAction?.Invoke();
        }

        public override void Dispose() {
            try {
            } catch (Exception ex) {
                Logger.Error($"DISPOSE FAILED CAUSE", ex);
            } finally {
                base.Dispose();
            }
        }

        /// <summary>
        /// Generated hook that runs after FullName changes; clearing the error lets the user retry
        /// after a failure.
        /// </summary>
        partial void OnFullNameChanged(string value) {
            _fullNameTouched = true;
            OnPropertyChanged(nameof(IsCanSendInvitation));
            IsShowError = false;
            ErrorMessage = string.Empty;
        }

        partial void OnEmailChanged(string value) {
            _emailTouched = true;
            // IsCanSendInvitation is computed, so it needs an explicit change notification when
            // Email changes.
            OnPropertyChanged(nameof(IsCanSendInvitation));
            IsShowError = false;
            ErrorMessage = string.Empty;
        }
    }
}
