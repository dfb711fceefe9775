/*
 * Hosts the manage-members settings area and switches its content between a members list and an
 * invitations list. Members and Invitation each flip the two navigation flags, replace
 * CurrentScreenManage with a new detail view model built on the shared settings data and a keyed
 * selection cache, and load its first page. The two caches are resolved once in the constructor
 * and kept in fields, so they outlive the detail view models created on each switch. The
 * constructor opens on the members list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Configurations;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using ValleVia.ViewModels.Dialogs.Setting.Personal;
using ValleVia.Views.Dialogs;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Setting.Enterprise
{
    public partial class GPAMainManageMemberSettingViewModel : GPABaseViewModel
    {
        private readonly ILog Logger;
        private readonly GPANavigationService _navigationService;
        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        [ObservableProperty]
        private GPABaseViewModel? _currentScreenManage;

        [ObservableProperty]
        bool? _isNavigatoMember;

        [ObservableProperty]
        bool? _isNavigatoInvitations;

        /// <summary>
        /// This field and the member cache below are passed by ref to the detail view models, which
        /// can therefore read the cache held here and replace it.
        /// </summary>
        GPAISelectionCacheService? _cacheServiceInvitation;

        GPAISelectionCacheService? _cacheServiceMember;

        public Action? CloseAction { get; set; }

        public GPAMainManageMemberSettingViewModel(GPANavigationService navigationService,
            GPASettingSharedDataModel sharedDataModel)
        {

            Logger = LogManager.GetLogger(typeof(GPAMainManageMemberSettingViewModel).RemoveNamespaceFromType());

            // Both flags start at false rather than null, so neither tab shows as selected until a
            // command sets one.
            IsNavigatoMember = false;

            IsNavigatoInvitations = false;

            // GetRequiredKeyedService throws when nothing is registered under the key, and the
            // constructor does not catch it. If App.ServiceProvider is null, the field simply
            // stays null.
            _cacheServiceInvitation = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("InvitationManager");

            _cacheServiceMember = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("MemberManager");


            _navigationService = navigationService;

            SettingSharedDataModel = sharedDataModel;


            AppModelBase.WindowTitle = "Settings";

            // Execute starts the async Members command without awaiting it, so the constructor
            // returns once the first await yields. Errors from the first load are caught and
            // logged inside Members.
            MembersCommand.Execute(null);



        }

        [RelayCommand]
        public async Task Members()
        {
            try
            {
                if (_navigationService == null || SettingSharedDataModel == null)
                    return;

                IsNavigatoMember = true;

                IsNavigatoInvitations = false;


                // The outgoing invitations view model is disposed before it is replaced.
                if (CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel invitationVM)
                    invitationVM.Dispose();


                // Passing by ref lets the new members view model work with, or swap, the cache
                // this view model keeps, so the cache survives tab switches.
                CurrentScreenManage = new GPAManagerDetailMemberSettingViewModel(_navigationService, SettingSharedDataModel, ref _cacheServiceMember);

                if (CurrentScreenManage is GPAManagerDetailMemberSettingViewModel memberSettingVM)
                {
                    // CurrentScreenManage is assigned before loading, so the bound view can show
                    // the new screen while page 1 is being fetched.
                    await memberSettingVM.LoadPageAsync(1);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        [RelayCommand]
        public async Task Invitation()
        {
            try
            {

                if (_navigationService == null || SettingSharedDataModel == null)
                    return;

                IsNavigatoMember = false;

                IsNavigatoInvitations = true;

                // The invitation cache field is handed over by ref in the same way as the member
                // cache in Members.
                CurrentScreenManage = new GPAManagerDetailInvitaionsSettingViewModel(_navigationService, SettingSharedDataModel, ref _cacheServiceInvitation);

                if (CurrentScreenManage is GPAManagerDetailInvitaionsSettingViewModel managerDetailInvitaionsSettingViewModel)
                {
                    await managerDetailInvitaionsSettingViewModel.LoadPageAsync(1);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

    }
}
