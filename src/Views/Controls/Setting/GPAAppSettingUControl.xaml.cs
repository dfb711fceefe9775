/*
 * Hosts the app settings panel, bound to a view model shared through GPAMainViewModel, and reacts
 * to the Windows Hello switch. A click writes the switch state to the APP section of the INI
 * store, then either deletes the stored session or builds a new Keycloak session holding only a
 * refresh token from the loaded config, saves it as JSON and loads it back. Any exception in the
 * handler is logged and not rethrown.
 */
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting;
using log4net;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ValleVia.Services;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.ViewModels.Windows;

namespace ValleVia.Views.Controls.Setting
{
    /// <summary>
    /// Interaction logic for GPAAppSettingUControl.xaml
    /// </summary>
    public partial class GPAAppSettingUControl : UserControl
    {
        #region Log

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAppSettingUControl)));

        #endregion

        public GPAAppSettingUControl()
        {
            InitializeComponent();
            // Each instance of this control binds to the same static view model, so state set from
            // one panel shows in every other.
            DataContext = ValleVia.ViewModels.Windows.GPAMainViewModel.SharedAppSettingViewModel;
        }

        #region Control Event

        private async void ToggleSwitchWinHello_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var toggle = (Wpf.Ui.Controls.ToggleSwitch)sender;
                // IsChecked is nullable and only true counts as on, so an indeterminate switch is
                // treated as off.
                bool isOn = toggle.IsChecked == true;

                GPAIniService.Instance.SetValue("APP", "WINDOW_HELLO", ValleVia.Helpers.GPAHelper.BoolToString(isOn));
                GPAIniService.Instance.SaveAsync();

                if (!isOn)
                {
                    GPASessionService.Instance.DeleteSession();                    
                }
                else
                {
                    // If the config, its restAPI section or its refresh token is null, the session
                    // is saved with an empty refresh token.
                    GPAKeycloakTokenObj tokenObj = new GPAKeycloakTokenObj() { RefreshToken = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken ?? string.Empty };
                    GPAKeycloakSessionObj sessionObj = new GPAKeycloakSessionObj() { Token = tokenObj };
                    string sessionString = JsonConvert.SerializeObject(sessionObj);
                    GPASessionService.Instance.SaveSession(sessionString);
                    await GPASessionService.Instance.LoadSession(false);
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
