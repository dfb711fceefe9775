using CommunityToolkit.Mvvm.Messaging;
using log4net;
using Newtonsoft.Json;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.Constants;
using ValleVia.Helpers;

namespace ValleVia.Services
{
    /// <summary>
    /// The signed-in session of the current user: the tokens from Keycloak, kept in the session
    /// file under the local application data folder and loaded back into SessionLoaded. Its refresh token is
    /// also kept as the Windows credential that the start (Windows Hello) and the quit read.
    /// </summary>
    public class GPASessionService
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASessionService)));

        private static readonly Lazy<GPASessionService> _instance = new(() => new GPASessionService());
        public static GPASessionService Instance => _instance.Value;

        private readonly string _sessionFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GPALogConstants.ROOT_LOG_DIRECTORY_NAME, "session.json");

        public GPAKeycloakSessionObj? SessionLoaded { get; private set; }

        /// <summary>
        /// The access token as the Authorization header takes it: the receiver stores it already
        /// prefixed by its type, as in "Bearer abc".
        /// </summary>
        public string? AccessTokenWithType => SessionLoaded?.Token?.AccessToken;

        /// <summary>
        /// Whether the loaded refresh token has lapsed; null while no session is loaded.
        /// </summary>
        public bool? RefreshTokenExpired { get; private set; }

        public void SaveSession(string session)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_sessionFilePath)!);
            File.WriteAllText(_sessionFilePath, session);
            if (OperatingSystem.IsWindows())
                GPACredentialManagerService.Instance.SaveString(GPAConstants.WIN_CREDENTIAL_TARGET_NAME_SESSION,
                    JsonConvert.DeserializeObject<GPAKeycloakSessionObj>(session)?.Token?.RefreshToken ?? string.Empty);
        }

        /// <summary>
        /// Reads the session file into SessionLoaded. A first load (not a token renewal) tells the
        /// login screen through SESSION_LOADED whether the refresh token has expired.
        /// </summary>
        public async Task LoadSession(bool isRenewalToken)
        {
            try
            {
                SessionLoaded = File.Exists(_sessionFilePath)
                    ? JsonConvert.DeserializeObject<GPAKeycloakSessionObj>(await File.ReadAllTextAsync(_sessionFilePath))
                    : null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                SessionLoaded = null;
            }

            try
            {
                RefreshTokenExpired = SessionLoaded == null ? null : GPAJwtHelper.Parse(SessionLoaded.Token?.RefreshToken ?? string.Empty)?.IsExpiredBak ?? true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                RefreshTokenExpired = true;
            }

            if (!isRenewalToken)
            {
                WeakReferenceMessenger.Default.Send(
                    new GPAMessageViewModelService(Enums.GPAMVVMEnum.MessageType.SESSION_LOADED, RefreshTokenExpired == true));
            }
        }

        /// <summary>
        /// Deletes the stored session; the loaded one stays in use until the next load, so turning
        /// Windows Hello off does not sign the user out.
        /// </summary>
        public void DeleteSession()
        {
            File.Delete(_sessionFilePath);
            if (OperatingSystem.IsWindows())
                GPACredentialManagerService.Instance.Delete(GPAConstants.WIN_CREDENTIAL_TARGET_NAME_SESSION);
        }
    }
}
