using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.TrustedSIC;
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
        /// Copies the app version from the dialog view model once on load; if the data context is
        /// another type the text stays unchanged.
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
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
