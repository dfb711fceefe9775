using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Helpers;

namespace ValleVia.Models.Bases
{
    /// <summary>
    /// The state that every dialog shares: the dialog window's title and the program's version.
    /// </summary>
    public partial class GPABaseDialogModel : ObservableObject
    {
        public static GPABaseDialogModel Instance { get; } = new GPABaseDialogModel();

        [ObservableProperty]
        private string _windowTitle = string.Empty;

        public string AppVersion => GPAAssemblyHelper.GetAppInfoVersion();
    }
}
