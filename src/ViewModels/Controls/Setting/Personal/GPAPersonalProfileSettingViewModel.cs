/*
 * Backs the personal profile settings page and starts the flow that refreshes personal data from
 * VNeID. UpdateFromVNeID closes the host, asks the OAuth2 receiver whether the account's citizen
 * personal number may be used, and reports a failure in a system-tray balloon. Otherwise it opens
 * a modal info-sharing dialog that receives the shared auth data. Receive replaces
 * SettingSharedDataModel when a matching message arrives, so the page shows the updated account.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Response.Normal.Keycloak;
using ValleVia.Configurations.OAuth;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Setting.Personal;
using ValleVia.Views.Dialogs;
using ValleVia.Views.Dialogs.Certificate;
using log4net;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Setting.Personal
{
    public partial class GPAPersonalProfileSettingViewModel : GPABaseViewModel,
        CommunityToolkit.Mvvm.Messaging.IRecipient<GPAMessageViewModelService>
    {
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPASettingSharedDataModel? _settingSharedDataModel;

        public Action? CloseAction { get; set; }

        private readonly ILog Logger = LogManager.GetLogger(typeof(GPAPersonalProfileSettingViewModel).RemoveNamespaceFromType());

        /// <summary>
        /// With this constructor _navigationService stays null, so UpdateFromVNeID only closes the
        /// host and returns.
        /// </summary>
        public GPAPersonalProfileSettingViewModel()
        {

        }
        public GPAPersonalProfileSettingViewModel(GPANavigationService navigationService,
            GPASettingSharedDataModel sharedDataModel)
        {

            _navigationService = navigationService;

            SettingSharedDataModel = sharedDataModel;

            AppModelBase.WindowTitle = "Settings";

            // Activating registers this view model's IRecipient handler, which is what allows
            // Receive to be called.
            IsActive = true;

        }

        [RelayCommand]
        public async Task UpdateFromVNeID()
        {
            try
            {
                // The host closes first, even on the paths below that return early.
                CloseAction?.Invoke();

                if (_navigationService == null)
                    return;


                // When there is no shared model or no current account, the request is sent with a
                // null CitizenPid.
                GPAKeycloakCheckCitizenPidDataResp checkCitizenId = await GPAOAuth2ReceiverV2.Instance.CheckVneidCitizenPidAsync(new GPAKeycloakCheckUserObj()
                {
                    CitizenPid = this.SettingSharedDataModel?.AuthSharedData.CurrentAccount?.PersonalNumber,
                });

                // A null response and an unsuccessful one are both reported as a system error.
                // Allowed is checked only on a successful response.
                if (checkCitizenId == null || !checkCitizenId.IsSuccess)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);

                    return;
                }
                else if (!checkCitizenId.Allowed)
                {
                    // A successful response with Allowed false shows the CitizenIDExisted text and
                    // stops before any dialog is built.
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["CitizenIDExisted"]!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);

                    return;
                }

                // A new, empty certificate shared-data model is made only for this dialog host and
                // is not kept by the page.
                GPADialogActionCertSharedDataModel dialogAddCertSharedDataModel = new();

                GPAMainDigalogViewModel mainDialogVM = new(dialogAddCertSharedDataModel, _navigationService!, Enums.GPAGUIEnum.DialogAction.INFO_SHARING);


                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = System.Windows.Application.Current.MainWindow
                };


                // The sharing view model gets the AuthSharedData reference from this page's shared
                // model. Its CloseAction closes the dialog created above.
                GPAAuthenShareDataSettingViewModel sharInfoAuthVM = new(_navigationService!,
                    SettingSharedDataModel?.AuthSharedData!, Enums.GPAMVVMEnum.MessageType.EDIT_PERSONAL_ACCOUNT)
                {
                    CloseAction = () => generalDialog.Close()
                };

                mainDialogVM.NavigateToDialog(sharInfoAuthVM);

                // ShowDialog blocks until the dialog closes, so the debug line below is written
                // afterwards.
                generalDialog.ShowDialog();

                Logger.Debug("GO SHARING DATA...");

            }
            catch (Exception ex)
            {
                // Errors from the check or the dialog are logged with the exception and not
                // rethrown.
                Logger.Error(" SHARING DATA FAILED", ex);
            }

        }

        /// <summary>
        /// Only EDITED_PERSONAL_ACCOUNT and the account the login screen rebuilds from the
        /// identity provider are handled, and only when the payload is a
        /// GPASettingSharedDataModel; anything else is ignored.
        /// </summary>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
                // Both message types share one branch and update the page in the same way.
                case ValleVia.Enums.GPAMVVMEnum.MessageType.UPDATE_ACCOUNT_KEYCLOAK:
                case ValleVia.Enums.GPAMVVMEnum.MessageType.EDITED_PERSONAL_ACCOUNT:
                    {
                        // Any other payload type is ignored, leaving the current model in place.
                        if (messageViewModelService.Payload is GPASettingSharedDataModel payload)
                        {
                            SettingSharedDataModel = payload;
                        }
                    }
                    break;
            }
        }
    }
}
