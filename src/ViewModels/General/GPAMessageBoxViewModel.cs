/*
 * Backs a message box dialog whose title, message and type (INFO by default) are generated by the
 * toolkit as bindable properties from the underscore fields. Its Cancel command runs the
 * CloseAction that the opener assigned, and does nothing when none is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using System;

namespace ValleVia.ViewModels.General
{
    public partial class GPAMessageBoxViewModel : GPABaseDialogViewModel
    {
#pragma warning disable
        private readonly GPANavigationService _navigationService;
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMessageBoxViewModel)));
        [ObservableProperty]
        private string _title;

        [ObservableProperty]
        private string _message;

        [ObservableProperty]
        private GPAGUIEnum.MessageBoxType _messageType = GPAGUIEnum.MessageBoxType.INFO;

        public Action CloseAction { get; set; }

        public GPAMessageBoxViewModel()
        {
        }

        public GPAMessageBoxViewModel(GPANavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        [RelayCommand]
        public void Cancel()
        {
            // Unlike the loading view model, this has no closed flag, so every execution of Cancel
            // invokes CloseAction again.
            CloseAction?.Invoke();
        }

    }
}
