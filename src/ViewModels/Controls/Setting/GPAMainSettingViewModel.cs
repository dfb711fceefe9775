/*
 * Drives the settings area: a navigation pane whose items are shown or hidden by the signed-in
 * account's role, and a content slot (CurrentScreenSetting) that holds a freshly built child view
 * model for the chosen page. The constructor reads the role from a GPAMainCertViewModel parent and
 * sets which items are visible. It then opens either the app settings page, when the shared
 * model's NeedAppSettings flag is raised, or a profile page, using the same generated commands the
 * pane items use. Each page command disposes a nested invitation-detail view model if one is open,
 * swaps in the new page and updates the Active flags that mark the selected item. A
 * SWITCHED_ACCOUNT message reruns the visibility and page choice for the new account, and a
 * Windows Hello availability check records its result on the shared app-setting model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.Setting.Enterprise;
using ValleVia.ViewModels.Controls.Setting.Personal;
using ValleVia.ViewModels.Windows;
using log4net;
using System;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Setting
{
    public partial class GPAMainSettingViewModel : GPABaseViewModel, IRecipient<Services.GPAMessageViewModelService>
    {
        #region - Log4Net for Logging -

        /// <summary>
        /// Named after this type with its namespace stripped. It is assigned before the
        /// constructor's try block because both the constructor's catch block and
        /// CheckWindowHelloAsync log through it.
        /// </summary>
        private readonly ILog Logger;

        #endregion

        /// <summary>
        /// Passed to every child page view model; each page command does nothing while it is null.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        public Action CloseAction { get; set; }

        #region - Constructor -

        public GPAMainSettingViewModel(
                            GPANavigationService navigationService,
                            Models.Controls.Setting.GPASettingSharedDataModel sharedDataModel,
                            GPABaseViewModel parentViewModel
        )
        {
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainSettingViewModel)));

            // Defaults are written to the backing fields rather than the generated properties, so
            // no PropertyChanged events are raised during construction. Every item starts hidden
            // and inactive, and the pane starts expanded at an open width of 320.
            _isActiveNaviItemPersonalProfileInfo = false;
            _isVisibleNaviItemPersonalProfileInfo = false;

            _isActiveNaviItemEnterpriseProfileInfo = false;
            _isVisibleNaviItemEnterpriseProfileInfo = false;

            _isActiveNaviItemEnterpriseManagerMembers = false;
            _isVisibleNaviItemEnterpriseManagerMembers = false;

            _isActiveNaviItemApp = false;

            _isActiveNaviItemAbout = false;

            _isCollapsedPane = false;
            _paneOpenLength = 320;

            try
            {
                // Active
                this.IsActive = true;

                // Starts the Windows Hello check without awaiting it, so the constructor carries
                // on while CheckAvailabilityAsync is pending. The check uses neither the
                // navigation service nor this instance's shared model, so it does not depend on
                // them being assigned yet.
                CheckWindowHelloCommand.Execute(null);

                _navigationService = navigationService;
                // Must be set before any page command runs below, because each command returns
                // early while SettingSharedDataModel is null.
                SettingSharedDataModel = sharedDataModel;

                ParentViewModel = parentViewModel;

                // Setup Properties
                AppModelBase.WindowTitle = "Settings";
                AppModelBase.IsSwapRoleButtonVisible = true;

                // Only a GPAMainCertViewModel parent supplies the account; with any other parent
                // no role item is made visible and CurrentScreenSetting stays null.
                if (ParentViewModel is GPAMainCertViewModel vmParent)
                {
                    // A missing account gives a null role, which fails the PERSONAL test and falls
                    // to the enterprise branch, where the null user type lands in the default
                    // case.
                    var userRole = vmParent.AuthSharedDataModel?.CurrentAccount?.UserRole;

                    if (userRole is GPAAuthEnum.UserRole.PERSONAL)
                    {
                        IsVisibleNaviItemPersonalProfileInfo = true;
                        IsVisibleNaviItemEnterpriseProfileInfo = false;
                        IsVisibleNaviItemEnterpriseManagerMembers = false;

                        // NeedAppSettings is a one-shot request: when it is set, the app settings
                        // page opens instead of the profile page, and the finally block clears it
                        // afterwards, even after an exception.
                        if (SettingSharedDataModel?.NeedAppSettings ?? false)
                            AppSettingsCommand.Execute(null);
                        else
                            PersonalProfileSettingsCommand.Execute(null);
                    }
                    else
                    {
                        var enterpriseUserType = vmParent.AuthSharedDataModel?.CurrentAccount?.EnterpriseUserType;

                        switch (enterpriseUserType)
                        {
                            case GPAAuthEnum.EnterpriseUserType.OWNER:
                            case GPAAuthEnum.EnterpriseUserType.INVITEE_OWNER:
                                // Owners and invited owners see both profile items but not member
                                // management, and the personal profile page opens by default.
                                IsActiveNaviItemPersonalProfileInfo = true;
                                IsVisibleNaviItemPersonalProfileInfo = true;
                                IsActiveNaviItemEnterpriseProfileInfo = false;
                                IsVisibleNaviItemEnterpriseProfileInfo = true;
                                IsVisibleNaviItemEnterpriseManagerMembers = false;

                                if (SettingSharedDataModel?.NeedAppSettings ?? false)
                                    AppSettingsCommand.Execute(null);
                                else
                                    PersonalProfileSettingsCommand.Execute(null);
                                break;

                            case GPAAuthEnum.EnterpriseUserType.INVITEE_MANAGER:
                                // An invited manager sees the enterprise profile and member
                                // management but not the personal profile.
                                // EnterpriseProfileSettings leaves both profile Active flags as
                                // they are, so the enterprise one is set here before that command
                                // runs.
                                IsActiveNaviItemEnterpriseProfileInfo = true;
                                IsVisibleNaviItemEnterpriseProfileInfo = true;
                                IsVisibleNaviItemPersonalProfileInfo = false;
                                IsVisibleNaviItemEnterpriseManagerMembers = true;

                                if (SettingSharedDataModel?.NeedAppSettings ?? false)
                                    AppSettingsCommand.Execute(null);
                                else
                                    EnterpriseProfileSettingsCommand.Execute(null);
                                break;

                            case GPAAuthEnum.EnterpriseUserType.USER:
                            case GPAAuthEnum.EnterpriseUserType.ADMIN:
                            default:
                                // USER, ADMIN and any other or null type have all three role items
                                // hidden; the enterprise profile page is still the default content
                                // unless app settings were requested.
                                IsActiveNaviItemEnterpriseProfileInfo = false;
                                IsVisibleNaviItemEnterpriseProfileInfo = false;
                                IsVisibleNaviItemPersonalProfileInfo = false;
                                IsVisibleNaviItemEnterpriseManagerMembers = false;

                                if (SettingSharedDataModel?.NeedAppSettings ?? false)
                                    AppSettingsCommand.Execute(null);
                                else
                                    EnterpriseProfileSettingsCommand.Execute(null);
                                break;
                        }
                    }
                }

                GPAZoomBehaviorHelper.MaxScaleReached += OnMaxScaleReached;
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and swallowed, so construction still
                // completes, possibly with no page shown.
                Logger.Error(ex);
            }
            finally
            {
                // Disable need to show app setting
                if (SettingSharedDataModel is not null)
                    SettingSharedDataModel.NeedAppSettings = false;
            }
        }

        #endregion

        #region - Ui Properties -

        /// <summary>
        /// Each [ObservableProperty] field produces a public property that raises PropertyChanged,
        /// e.g. _isActiveNaviItemPersonalProfileInfo becomes IsActiveNaviItemPersonalProfileInfo.
        /// The Visible flags follow the account role, and the Active flags follow the page that was
        /// last opened.
        /// </summary>
        [ObservableProperty]
        private bool? _isActiveNaviItemPersonalProfileInfo;


        [ObservableProperty]
        private bool? _isVisibleNaviItemPersonalProfileInfo;


        [ObservableProperty]
        private bool? _isActiveNaviItemEnterpriseProfileInfo;


        [ObservableProperty]
        private bool? _isVisibleNaviItemEnterpriseProfileInfo;


        [ObservableProperty]
        private bool? _isActiveNaviItemEnterpriseManagerMembers;


        [ObservableProperty]
        private bool? _isVisibleNaviItemEnterpriseManagerMembers;


        [ObservableProperty]
        private bool? _isActiveNaviItemApp;


        [ObservableProperty]
        private bool? _isActiveNaviItemAbout;


        /// <summary>
        /// The same reference is handed to the constructor of each child page view model built by
        /// the commands below.
        /// </summary>
        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;


        /// <summary>
        /// Holds the page currently shown; each page command replaces it with a newly constructed
        /// view model rather than reusing a previous one.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel _currentScreenSetting;


        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;


        [ObservableProperty]
        private bool? _isCollapsedPane;


        [ObservableProperty]
        private double? _paneOpenLength;

        #endregion

        #region - Commands -

        /// <summary>
        /// Generated as PersonalProfileSettingsCommand. Like the other page commands, it returns
        /// without change if the navigation service or shared model is null. Otherwise it disposes
        /// an invitation-detail view model nested in the member-management page, builds a new
        /// personal profile page and marks only the personal item active.
        /// </summary>
        [RelayCommand]
        public void PersonalProfileSettings()
        {
            if (_navigationService is not null && SettingSharedDataModel is not null)
            {
                // Clear VM
                if (CurrentScreenSetting is GPAMainManageMemberSettingViewModel vm && vm.CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel vmDetail)
                    vmDetail.Dispose();

                CurrentScreenSetting = new GPAPersonalProfileSettingViewModel(_navigationService, SettingSharedDataModel);

                IsActiveNaviItemPersonalProfileInfo = true;
                IsActiveNaviItemEnterpriseProfileInfo = false;
                IsActiveNaviItemApp = false;
                IsActiveNaviItemAbout = false;
                IsActiveNaviItemEnterpriseManagerMembers = false;
            }
        }


        /// <summary>
        /// Unlike the other page commands, this one leaves IsActiveNaviItemPersonalProfileInfo and
        /// IsActiveNaviItemEnterpriseProfileInfo untouched, so whichever profile flag the caller
        /// set beforehand stays as it was.
        /// </summary>
        [RelayCommand]
        public void EnterpriseProfileSettings()
        {
            if (_navigationService is not null && SettingSharedDataModel is not null)
            {
                // Clear VM
                if (CurrentScreenSetting is GPAMainManageMemberSettingViewModel vm && vm.CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel vmDetail)
                    vmDetail.Dispose();

                CurrentScreenSetting = new GPAEnterpriseProfileSettingViewModel(_navigationService, SettingSharedDataModel);

                IsActiveNaviItemApp = false;
                IsActiveNaviItemAbout = false;
                IsActiveNaviItemEnterpriseManagerMembers = false;
            }
        }


        /// <summary>
        /// Creates the page whose nested invitation-detail view model every page command, including
        /// this one, disposes before switching away from it.
        /// </summary>
        [RelayCommand]
        public void EnterpriseManageMembersSettings()
        {
            if (_navigationService is not null && SettingSharedDataModel is not null)
            {
                // Clear VM
                if (CurrentScreenSetting is GPAMainManageMemberSettingViewModel vm && vm.CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel vmDetail)
                    vmDetail.Dispose();

                CurrentScreenSetting = new GPAMainManageMemberSettingViewModel(_navigationService, SettingSharedDataModel);

                IsActiveNaviItemPersonalProfileInfo = false;
                IsActiveNaviItemEnterpriseProfileInfo = false;
                IsActiveNaviItemApp = false;
                IsActiveNaviItemAbout = false;
                IsActiveNaviItemEnterpriseManagerMembers = true;
            }
        }


        /// <summary>
        /// Also chosen by the constructor when NeedAppSettings is raised; it clears every other
        /// Active flag.
        /// </summary>
        [RelayCommand]
        public void AppSettings()
        {
            if (_navigationService is not null && SettingSharedDataModel is not null)
            {
                // Clear VM
                if (CurrentScreenSetting is GPAMainManageMemberSettingViewModel vm && vm.CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel vmDetail)
                    vmDetail.Dispose();

                CurrentScreenSetting = new GPAAppSettingViewModel(_navigationService, SettingSharedDataModel);

                IsActiveNaviItemApp = true;
                IsActiveNaviItemAbout = false;
                IsActiveNaviItemPersonalProfileInfo = false;
                IsActiveNaviItemEnterpriseProfileInfo = false;
                IsActiveNaviItemEnterpriseManagerMembers = false;
            }
        }


        /// <summary>
        /// Follows the same pattern as AppSettings, selecting the About item and clearing the other
        /// Active flags.
        /// </summary>
        [RelayCommand]
        public void AboutSettings()
        {
            if (_navigationService is not null && SettingSharedDataModel is not null)
            {
                // Clear VM
                if (CurrentScreenSetting is GPAMainManageMemberSettingViewModel vm && vm.CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel vmDetail)
                    vmDetail.Dispose();

                CurrentScreenSetting = new GPAAboutSettingViewModel(_navigationService, SettingSharedDataModel);

                IsActiveNaviItemApp = false;
                IsActiveNaviItemAbout = true;
                IsActiveNaviItemPersonalProfileInfo = false;
                IsActiveNaviItemEnterpriseProfileInfo = false;
                IsActiveNaviItemEnterpriseManagerMembers = false;
            }
        }


        /// <summary>
        /// Generated as CheckWindowHelloCommand. It works on the static
        /// GPAMainViewModel.SharedAppSettingViewModel rather than on this instance's shared model.
        /// If that view model exists without a shared model, a new GPASettingSharedDataModel is
        /// attached so the result has somewhere to go. IsUseWindowHello becomes true only when
        /// UserConsentVerifier reports Available. Any other availability value, or an exception
        /// from the call, stores false. When no shared app-setting view model exists, nothing is
        /// stored.
        /// </summary>
        [RelayCommand]
		private async Task CheckWindowHelloAsync()
		{
			//https://learn.microsoft.com/en-us/windows/apps/develop/security/windows-hello

			// Add condition for unsupported of Windows Hello
			var sharedAppSettingViewModel = GPAMainViewModel.SharedAppSettingViewModel;
			if (sharedAppSettingViewModel?.SettingSharedDataModel == null)
			{
				var appSettingViewModel = GPAMainViewModel.SharedAppSettingViewModel;
				if (appSettingViewModel is not null)
					appSettingViewModel.SettingSharedDataModel = new GPASettingSharedDataModel();
			}

			try
			{
				// The shared model is read again after this await, so the model present when the
				// check completes receives the result.
				var check = await global::Windows.Security.Credentials.UI.UserConsentVerifier.CheckAvailabilityAsync();
				var settingSharedDataModel = GPAMainViewModel.SharedAppSettingViewModel?.SettingSharedDataModel;
				if (settingSharedDataModel is not null)
					settingSharedDataModel.IsUseWindowHello = check == global::Windows.Security.Credentials.UI.UserConsentVerifierAvailability.Available;
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				var settingSharedDataModel = GPAMainViewModel.SharedAppSettingViewModel?.SettingSharedDataModel;
				if (settingSharedDataModel is not null)
					settingSharedDataModel.IsUseWindowHello = false;
			}
		}

		#endregion

		#region - CommunityToolkit.Mvvm.Messaging.IRecipient Impletations -

		/// <summary>
		/// Handles only SWITCHED_ACCOUNT; any other message type, or a payload that is not a
		/// GPAAccountInfoModel, changes nothing. Unlike the constructor, it ignores NeedAppSettings
		/// and always opens a profile page, and its role mapping differs. OWNER here sees member
		/// management and opens the enterprise profile, while USER and ADMIN see both profile items
		/// and open the personal profile.
		/// </summary>
		public void Receive(Services.GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
                case Enums.GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                    var accountSwitch = messageViewModelService.Payload as Models.Auth.GPAAccountInfoModel;
                    if (accountSwitch != null)
                    {
                        switch (accountSwitch.UserRole)
                        {
                            // A personal account shows only the personal profile item and opens
                            // that page.
                            case GPAAuthEnum.UserRole.PERSONAL:
                                IsActiveNaviItemPersonalProfileInfo = true;
                                IsVisibleNaviItemPersonalProfileInfo = true;
                                IsVisibleNaviItemEnterpriseProfileInfo = false;
                                IsVisibleNaviItemEnterpriseManagerMembers = false;
                                
                                PersonalProfileSettingsCommand.Execute(null);
                                break;

                            default:
                                switch (accountSwitch.EnterpriseUserType)
                                {
                                    case GPAAuthEnum.EnterpriseUserType.OWNER:
                                        IsActiveNaviItemEnterpriseProfileInfo = true;
                                        IsVisibleNaviItemEnterpriseProfileInfo = true;
                                        IsVisibleNaviItemPersonalProfileInfo = false;
                                        IsVisibleNaviItemEnterpriseManagerMembers = true;

                                        EnterpriseProfileSettingsCommand.Execute(null);
                                        break;

                                    case GPAAuthEnum.EnterpriseUserType.USER:
                                    case GPAAuthEnum.EnterpriseUserType.ADMIN:
                                        IsActiveNaviItemPersonalProfileInfo = true;
                                        IsVisibleNaviItemPersonalProfileInfo = true;
                                        IsActiveNaviItemEnterpriseProfileInfo = false;
                                        IsVisibleNaviItemEnterpriseProfileInfo = true;
                                        IsVisibleNaviItemEnterpriseManagerMembers = false;

                                        PersonalProfileSettingsCommand.Execute(null);
                                        break;

                                    // INVITEE_MANAGER, INVITEE_OWNER and any other type show only
                                    // the enterprise profile item and open that page; member
                                    // management stays hidden.
                                    case GPAAuthEnum.EnterpriseUserType.INVITEE_MANAGER:
                                    default:
                                        IsActiveNaviItemEnterpriseProfileInfo = true;
                                        IsVisibleNaviItemEnterpriseProfileInfo = true;
                                        IsVisibleNaviItemPersonalProfileInfo = false;
                                        IsVisibleNaviItemEnterpriseManagerMembers = false;

                                        EnterpriseProfileSettingsCommand.Execute(null);
                                        break;
                                }

                                break;
                        }
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Attached to GPAZoomBehaviorHelper.MaxScaleReached in the constructor; it receives the
        /// sender and the scale that was reached.
        /// </summary>
        private void OnMaxScaleReached(object sender, double scale)
        {
        }
    }
}
