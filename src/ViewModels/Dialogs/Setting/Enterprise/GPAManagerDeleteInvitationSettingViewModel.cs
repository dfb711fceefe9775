/*
 * Backs a confirmation dialog for deleting an enterprise invitation. Confirming reads the selected
 * invitation from the shared settings model given to the constructor. It then broadcasts that
 * invitation on the default weak-reference messenger as an invitation-delete message, for
 * whichever recipient handles it. Confirm and cancel both end by invoking CloseAction, which the
 * code that shows the dialog supplies.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Windows;

namespace ValleVia.ViewModels.Dialogs.Setting.Enterprise
{
    public partial class GPAManagerDeleteInvitationSettingViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        /// <summary>
        /// The dialog host sets this. Because every call uses the null-conditional form, closing
        /// does nothing if it was never set.
        /// </summary>
        public Action? CloseAction { get; set; }
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerDeleteInvitationSettingViewModel)));

        /// <summary>
        /// This constructor leaves SettingSharedDataModel null, so confirming always takes the
        /// failure path: it logs, shows an error hint and closes.
        /// </summary>
        public GPAManagerDeleteInvitationSettingViewModel()
        {

        }
        public GPAManagerDeleteInvitationSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel settingSharedDataModel)
        {
            _navigationService = navigationService;
            SettingSharedDataModel = settingSharedDataModel;
        }

        [RelayCommand]
        public void DeleteInvitationConfirm()
        {
            try
            {
                // A missing model or missing selection becomes an exception, so it takes the same
                // path as a failed send. That path logs the error, shows a localized error balloon
                // for 5000 ms and closes the dialog.
                if (SettingSharedDataModel == null || SettingSharedDataModel.SelectedInvitation == null)
                {
                    throw new ArgumentNullException("SELECTED INVITATION IS NULL");
                }
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTEPRISE_DELETE_INVITATION, SettingSharedDataModel.SelectedInvitation));
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["DeleteInvitationFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            }
            finally
            {
                // The dialog closes whether the message was sent or the error path ran.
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
