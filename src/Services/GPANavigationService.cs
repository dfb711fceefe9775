using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.ViewModels.Bases;

namespace ValleVia.Services
{
    /// <summary>
    /// The screen navigation of the program: the screen shown in the main window and the one
    /// shown in the open dialog. The main view model follows CurrentViewModel through
    /// PropertyChanged.
    /// </summary>
    public partial class GPANavigationService : ObservableObject
    {
        [ObservableProperty]
        private GPABaseViewModel? _currentViewModel;

        [ObservableProperty]
        private GPABaseDialogViewModel? _currentDialogViewModel;

        public void NavigateTo(GPABaseViewModel viewModel)
        {
            CurrentViewModel = viewModel;
        }

        public void NavigateToDialog(GPABaseDialogViewModel dialogViewModel)
        {
            CurrentDialogViewModel = dialogViewModel;
        }
    }
}
