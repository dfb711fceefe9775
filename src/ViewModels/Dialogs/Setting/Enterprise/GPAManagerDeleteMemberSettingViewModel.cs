/*
 * Backs a confirmation dialog for removing an enterprise member. When the shared settings model
 * has a selected member, confirming logs the member's name and broadcasts the member on the
 * default weak-reference messenger as a member-delete message. It then asks the shared system
 * tray, if one exists, to show a localized info balloon. Confirm and cancel both finish by
 * invoking the host-supplied CloseAction.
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

namespace ValleVia.ViewModels.Dialogs.Setting.Enterprise
{
    public partial class GPAManagerDeleteMemberSettingViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        public Action? CloseAction { get; set; }
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerDeleteMemberSettingViewModel)));

        public GPAManagerDeleteMemberSettingViewModel()
        {

        }
        public GPAManagerDeleteMemberSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel settingSharedDataModel)
        {
            _navigationService = navigationService;
            SettingSharedDataModel = settingSharedDataModel;
        }

        [RelayCommand]
        public void DeleteMemberConfirm()
        {
            try
            {
                // If there is no model or no selected member, nothing is sent and no balloon
                // appears, but the finally block still closes the dialog.
                if (SettingSharedDataModel != null && SettingSharedDataModel.SelectedManageMember != null)
                {
                    this.Logger.Info($"DELTED MEMBER {SettingSharedDataModel.SelectedManageMember!.FullName}");
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTEPRISE_DELETE_MEMBER, SettingSharedDataModel.SelectedManageMember));
                    // WeakReferenceMessenger delivers messages synchronously, so the balloon
                    // appears only after the registered recipients have handled the delete.
                    GPAMainViewModel.SharedSystemtray?.ShowCustomBalloonCommand.Execute(new GPASystemTrayDataModel
                    {
                        BalloonMessage = GPALanguagesHelper.Instance.Text["DeletedMember"],
                        BalloonType = BalloonIcon.Info
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here, with no error balloon, and the dialog is then
                // closed below.
                this.Logger.Error(ex);
            }
            finally
            {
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
