using log4net;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.Configurations.Api;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Models.Certificates;
using ValleVia.VCSP;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Keeps the key-storage provider's configuration (VcspUtils) in step with the signed-in user:
    /// the tokens it signs with, its owner, and the certificates registered in the user's store.
    /// </summary>
    public class GPAVCSPHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAVCSPHelper)));

        private static readonly Lazy<GPAVCSPHelper> _instance = new(() => new GPAVCSPHelper());
        public static GPAVCSPHelper Instance => _instance.Value;

        /// <summary>
        /// The saved configuration, or null when there is none or it cannot be read.
        /// </summary>
        public VcspUtils.Config? LoadConfig()
        {
            return VcspUtils.VCSP_Utils.loadConfig(out var config) ? config : null;
        }

        public void SaveConfig(VcspUtils.Config config)
        {
            VcspUtils.VCSP_Utils.saveConfig(config);
        }

        /// <summary>
        /// Writes the user's tokens and identity into the configuration. Unless force is set, a
        /// configuration that already holds this user's refresh token is left as it is.
        /// </summary>
        public void PrepareConfig(GPAKeycloakTokenObj token, GPAKeycloakUserInfoObj userInfo, bool force = false)
        {
            var config = LoadConfig() ?? new VcspUtils.Config();
            var citizenPid = userInfo?.Identity?.CitizenPid ?? string.Empty;
            if (!force && config.ownerInfo.idCardNumber == citizenPid && config.restAPI.refreshToken == token.RefreshToken)
            {
                return;
            }

            config.restAPI = new VcspUtils.RestInfo
            {
                service_url = GPAAPIConfigurations.Instance.Workflow.BaseUrlLive,
                sso_url = GPAOAuthConstants.TOKEN_ENPOINT,
                sso_client_id = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                accessToken = token.AccessToken.Replace($"{token.TokenType} ", string.Empty),
                tokenType = string.IsNullOrEmpty(token.TokenType) ? "Bearer" : token.TokenType,
                refreshToken = token.RefreshToken,
                tokenId = token.IdToken,
                lifeTime = token.ExpiresIn,
                loginedTime = DateTime.Now.ToString("o"),
            };
            config.ownerInfo = new VcspUtils.OwnerInfo { idCardNumber = citizenPid, fullName = userInfo?.FullName ?? string.Empty };
            SaveConfig(config);
        }

        /// <summary>
        /// Registers the certificates in the user's store for the key-storage provider, keeping
        /// the containers of those already registered, and removes the provider's other
        /// certificates.
        /// </summary>
        public void RegisterCertToStore(List<GPACertInfoModel> certificates, List<VcspUtils.CertInfo>? registered = null)
        {
            var config = LoadConfig() ?? new VcspUtils.Config();
            config.certStorage = new List<VcspUtils.CertInfo>();

            foreach (var certificate in certificates.Where(c => !string.IsNullOrEmpty(c.CertData)))
            {
                var container = registered?.FirstOrDefault(r => r.derEncode == certificate.CertData)?.container;
                if (string.IsNullOrEmpty(container) && !VcspUtils.VCSP_Utils.regCert(certificate.CertData!, false, out container))
                {
                    Logger.Error($"CAN'T REGISTER CERTIFICATE {certificate.SerialNumber}");
                    continue;
                }

                config.addCert(new VcspUtils.CertInfo
                {
                    version = int.TryParse(certificate.Version, out var version) ? version : 0,
                    derEncode = certificate.CertData!,
                    connectorName = certificate.CertProvider ?? string.Empty,
                    credentialId = certificate.CredentialId ?? string.Empty,
                    container = container,
                    validFrom = certificate.ValidFrom ?? string.Empty,
                    validTo = certificate.ValidTo ?? string.Empty,
                    serialNumber = certificate.SerialNumber ?? string.Empty,
                    issuer_dn = certificate.IssuerDN,
                    subjectDN = certificate.Subject ?? string.Empty,
                    certType = (int)(certificate.Type == GPAMVVMEnum.CertificateType.TRUSTED_SIC ? VcspUtils.CertType.TRUSTEDSIC : VcspUtils.CertType.VNIED),
                });
            }

            VcspUtils.VCSP_Utils.checkAndUnregCert(config, false);
            SaveConfig(config);
        }

        /// <summary>
        /// Removes every certificate of the provider from the user's store, and from the
        /// configuration.
        /// </summary>
        public void UnregisterCertFromStore()
        {
            VcspUtils.VCSP_Utils.unregAllCert(false);
            var config = LoadConfig();
            if (config != null)
            {
                config.certStorage.Clear();
                SaveConfig(config);
            }
        }
    }
}
