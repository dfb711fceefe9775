using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.TrustedSIC;
using ValleVia.Models.Bases;
using ValleVia.ViewModels.Controls.Setting;
using ValleVia.ViewModels.Dialogs.Setting;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Setting
{
    /// <summary>
    /// Interaction logic for GPAAboutSettingUControl.xaml
    /// </summary>
    public partial class GPAAboutSettingUControl : UserControl
    {
        #region Log

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAboutSettingUControl)));

        #endregion

        public GPAAboutSettingUControl()
        {
            InitializeComponent();
        }

        #region Control Event

        /// <summary>
        /// Copies the app version once on load, for the dialog's view model and for the settings
        /// tab's; with any other data context the text stays unchanged.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GPAAboutSettingDialogViewModel vm = this.DataContext as GPAAboutSettingDialogViewModel;
                if (vm != null)
                {
                    TxtAppVersionValue.Text = vm.DialogModelBase.AppVersion;
                }
                else if (this.DataContext is GPAAboutSettingViewModel)
                {
                    TxtAppVersionValue.Text = GPABaseDialogModel.Instance.AppVersion;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
