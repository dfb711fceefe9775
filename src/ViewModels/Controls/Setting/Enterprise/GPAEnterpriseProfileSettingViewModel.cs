/*
 * Backs the enterprise profile settings page. It holds the shared settings data, shows the edit
 * action only to enterprise owners, and opens the modal editor for enterprise and invoice details.
 * EditEnterpriseInvoice closes the current host through CloseAction and then builds a general
 * dialog whose editor view model gets the same SettingSharedDataModel instance. Receive swaps in a
 * new shared model when an EDIT_PERSONAL_ACCOUNT message carries one, and the generated property
 * reports the change to bound views.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Setting.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using ValleVia.ViewModels.Dialogs.Setting.Personal;
using ValleVia.Views.Dialogs;
using log4net;
using System;

namespace ValleVia.ViewModels.Controls.Setting.Enterprise
{
    public partial class GPAEnterpriseProfileSettingViewModel : GPABaseViewModel,
        CommunityToolkit.Mvvm.Messaging.IRecipient<GPAMessageViewModelService>
    {
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        [ObservableProperty]
        bool _isShowEdit;

        public Action? CloseAction { get; set; }

        private readonly ILog Logger = LogManager.GetLogger(typeof(GPAEnterpriseProfileSettingViewModel).RemoveNamespaceFromType());

        /// <summary>
        /// With this constructor _navigationService stays null, so EditEnterpriseInvoice returns at
        /// its first check without opening anything.
        /// </summary>
        public GPAEnterpriseProfileSettingViewModel()
        {

        }

        public GPAEnterpriseProfileSettingViewModel(GPANavigationService navigationService,
            GPASettingSharedDataModel sharedDataModel)
        {
            Logger = LogManager.GetLogger(typeof(GPAEnterpriseProfileSettingViewModel).RemoveNamespaceFromType());


            _navigationService = navigationService;

            SettingSharedDataModel = sharedDataModel;

            // Any null step in the chain makes the comparison false, so the edit action stays
            // hidden. For example, a missing CurrentAccount gives null == OWNER, which is false.
            IsShowEdit = SettingSharedDataModel?.AuthSharedData?.CurrentAccount?.EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER;

            AppModelBase.WindowTitle = "Settings";

            // Activating the view model registers its IRecipient handler, which is what lets
            // Receive get messages.
            IsActive = true;

        }

        [RelayCommand]
        public void EditEnterpriseInvoice()
        {
            try
            {
                if (_navigationService == null || SettingSharedDataModel == null)
                    return;


                // The hosting view is closed before the modal editor opens, so the editor is not
                // stacked over the settings window.
                CloseAction?.Invoke();

                GPAMainDigalogViewModel mainDialogVM = new(_navigationService!, GPAGUIEnum.DialogAction.EDIT_INFO_ENTERPRISE);

                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = System.Windows.Application.Current.MainWindow
                };

                // The dialog must exist before this lambda captures it, so the editor's
                // CloseAction can shut its own host window.
                GPAEditEnterpriseOrInvoiceViewModel authenticationDialogVM = new(_navigationService!,
                    SettingSharedDataModel)
                {
                    CloseAction = () => generalDialog.Close()
                };

                mainDialogVM.NavigateToDialog(authenticationDialogVM);

                // ShowDialog is modal, so the debug line below runs only after the dialog has
                // closed.
                generalDialog.ShowDialog();

                Logger.Debug("GO TO EDIT ENTERPRISE | INVOICE...");
            }
            catch (Exception e)
            {
                // Failures while building or showing the dialog are logged and not rethrown, so
                // the command never faults the UI.
                Logger.Error(e);
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }


        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
                case Enums.GPAMVVMEnum.MessageType.EDIT_PERSONAL_ACCOUNT:
                    {
                        // A payload of any other type is ignored and the current model is kept.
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
