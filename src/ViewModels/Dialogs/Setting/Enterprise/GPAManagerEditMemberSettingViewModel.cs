/*
 * Backs a dialog that edits an enterprise member's full name and email, both of which are
 * required. The constructor copies the selected member's values into the editable properties. Each
 * later change marks its field as touched and revalidates it, and GetErrors hides a field's errors
 * until that field is touched or a confirm sets ForceValidateAll. Confirm validates every field
 * and keeps the dialog open if any fail. Otherwise it writes the values onto the selected member,
 * broadcasts the member as a member-edit message, shows a tray balloon and closes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using System.ComponentModel.DataAnnotations;

namespace ValleVia.ViewModels.Dialogs.Setting.Enterprise
{
    public partial class GPAManagerEditMemberSettingViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        [Required(ErrorMessage = "Required")]
        private string _fullName;
        /// <summary>
        /// Stays false until FullName first changes. While it is false and ForceValidateAll is off,
        /// GetErrors reports nothing for FullName, so an untouched empty field shows no error.
        /// </summary>
        private bool _fullNameTouched;

        [ObservableProperty]
        [Required(ErrorMessage = "Required")]
        private string _email;
        private bool _emailTouched;

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;
        /// <summary>
        /// The first confirm sets this to true and nothing here resets it, so after one attempt all
        /// field errors stay visible.
        /// </summary>
        public bool ForceValidateAll { get; set; } = false;
        public Action? CloseAction { get; set; }
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerEditMemberSettingViewModel)));

        public GPAManagerEditMemberSettingViewModel()
        {

        }
        public GPAManagerEditMemberSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel settingSharedDataModel)
        {
            _navigationService = navigationService;
            SettingSharedDataModel = settingSharedDataModel;
            // Assigning through the generated properties runs OnFullNameChanged and
            // OnEmailChanged. A non-null prefilled value is therefore marked touched and validated
            // at once. A null value equals the field's default, raises no change and leaves the
            // field untouched.
            if (SettingSharedDataModel != null && SettingSharedDataModel.SelectedManageMember != null)
            {
                this.FullName = SettingSharedDataModel.SelectedManageMember.FullName;
                this.Email = SettingSharedDataModel.SelectedManageMember.Email;
            }

        }

        partial void OnFullNameChanged(string value)
        {
            _fullNameTouched = true;
            base.ValidateProperty(value, nameof(FullName));
        }

        partial void OnEmailChanged(string value)
        {
            _emailTouched = true;
            base.ValidateProperty(value, nameof(Email));
        }

        /// <summary>
        /// Returns an empty sequence for FullName or Email while that field is untouched and
        /// ForceValidateAll is off. Any other property name, or a touched field, falls through to
        /// the base errors.
        /// </summary>
        public new System.Collections.IEnumerable? GetErrors(string? propertyName)
        {
            if (propertyName == nameof(FullName) && !_fullNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            if (propertyName == nameof(Email) && !_emailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            return base.GetErrors(propertyName);
        }
        [RelayCommand]
        public void EditMemberConfirm()
        {
            try
            {
                ForceValidateAll = true;
                // Validates both required fields regardless of their touched flags.
                base.ValidateAllProperties();

                if (base.HasErrors)
                {
                    this.Logger.Error("INVALID PROPERTY");
                    // Returning before CloseAction leaves the dialog open so the user can correct
                    // the fields.
                    return;
                }
                if (SettingSharedDataModel != null && SettingSharedDataModel.SelectedManageMember != null)
                {
                    this.Logger.Info($"EDITED MEMBER {FullName}");
                    // The edited values are written onto SelectedManageMember before the message
                    // carrying that member is sent.
                    SettingSharedDataModel.SelectedManageMember.FullName = FullName;
                    SettingSharedDataModel.SelectedManageMember.Email = Email;
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTEPRISE_EDIT_MEMBER, SettingSharedDataModel.SelectedManageMember));
                    GPAMainViewModel.SharedSystemtray?.ShowCustomBalloonCommand.Execute(new GPASystemTrayDataModel
                    {
                        BalloonMessage = "Update information successfully",
                        BalloonType = BalloonIcon.Info
                    });
                }
                // This line is also reached when no member is selected, which closes the dialog
                // without saving anything.
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                // Any exception is logged and the dialog is closed. Values already written to the
                // member before the failure remain as written.
                CloseAction?.Invoke();
            }

        }
        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        public override void Dispose()
        {
            try
            {
            }
            catch (Exception ex)
            {
                this.Logger.Error("DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                base.Dispose();
            }
        }

    }
}
