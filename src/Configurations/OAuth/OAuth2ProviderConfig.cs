/*
 * Describes one OAuth 2 login target as a settings object and builds it from a provider enum. The
 * factory returns a fresh config on each call. The two Google cases carry fixed Google endpoints,
 * while the Keycloak-based cases take client id and redirect URI from GPAAPIConfigurations and
 * endpoints from GPAOAuthConstants. Per-flow query options travel in ExtraParams rather than in
 * dedicated properties.
 */
using ValleVia.Configurations.Api;
using ValleVia.Constants;
using ValleVia.Enums;
using System.Collections.Generic;

namespace ValleVia.Configurations.OAuth
{
    /// <summary>
    /// Properties the factory leaves unset keep these defaults. For example, AccessType stays
    /// "offline" and Prompt stays "consent" in every case, even where ExtraParams holds a different
    /// prompt value.
    /// </summary>
    public class GPAOAuth2ProviderConfig
    {
        public string Name { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string RedirectUri { get; set; } = "http://localhost";
        /// <summary>
        /// Scope is one space-separated string, and every factory case replaces this default.
        /// </summary>
        public string Scope { get; set; } = "openid profile email";
        /// <summary>
        /// The factory fills exactly one of SignUpEndpoint, ShareInfoEndpoint and
        /// AuthorizationEndpoint per case and leaves the other two empty, so which endpoint applies
        /// depends on the provider case.
        /// </summary>
        public string SignUpEndpoint { get; set; } = string.Empty;
        public string ShareInfoEndpoint { get; set; } = string.Empty;
        public string AuthorizationEndpoint { get; set; } = string.Empty;
        public string TokenEndpoint { get; set; } = string.Empty;
        public string ResponseType { get; set; } = "code";
        public string AccessType { get; set; } = "offline";
        public string Prompt { get; set; } = "consent";
        /// <summary>
        /// No factory case sets IdpHint. For the Google MID and VNeID flows, the hint goes into
        /// ExtraParams under kc_idp_hint instead.
        /// </summary>
        public string IdpHint { get; set; } = string.Empty;

        /// <summary>
        /// Entries are keyed by GPAOAuthConstants names. Each instance gets its own dictionary, so
        /// editing one config's entries does not affect another.
        /// </summary>
        public Dictionary<string, string> ExtraParams { get; set; } = new();
    }
    /// <summary>
    /// Stateless mapping from GPAAuthEnum.OAuthProvider to a filled GPAOAuth2ProviderConfig.
    /// </summary>
    public class GPAOAuth2ProviderFactory
    {
        /// <summary>
        /// Each call builds a new object. Client id and redirect URI are read from
        /// GPAAPIConfigurations.Instance during the call, while endpoint values come from
        /// GPAOAuthConstants fields set once when that class is initialized. Any enum value not
        /// listed throws NotImplementedException naming the value.
        /// </summary>
        public static GPAOAuth2ProviderConfig Create(GPAAuthEnum.OAuthProvider provider)
        {
            // GOOGLE_LOGIN asks for offline access with consent, and GOOGLE_PARSE_TOKEN holds only
            // grant_type=authorization_code. GOOGLE_LOGIN_MID and VNEID_LOGIN add prompt=login
            // with kc_idp_hint google or vneid, the first adding kc_prompt=share_info and the
            // second max_age=0. MID_LOGIN sends prompt=login plus kc_prompt=share_info,
            // MID_SIGN_UP sends only kc_prompt=share_info, and MID_SHARE_INFO sends prompt "login
            // share_info". The last two leave TokenEndpoint empty.
            return provider switch
            {
                GPAAuthEnum.OAuthProvider.GOOGLE_LOGIN =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "Google",
                        ClientId = "YOUR_GOOGLE_CLIENT_ID",
                        RedirectUri = "http://localhost",
                        Scope = "openid email profile",
                        AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth",
                        TokenEndpoint = "https://oauth2.googleapis.com/token",
                        ExtraParams = new()
                        {
                         { GPAOAuthConstants.ACCESS_TYPE_KEY, GPAOAuthConstants.ACCESS_TYPE_OFFLIINE_VALUE },
                         { GPAOAuthConstants.PROMPT_KEY, "consent" }
                        }
                    },
                GPAAuthEnum.OAuthProvider.GOOGLE_PARSE_TOKEN =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "Google",
                        ClientId = "YOUR_GOOGLE_CLIENT_ID",
                        RedirectUri = "http://localhost",
                        Scope = "openid email profile",
                        AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth",
                        TokenEndpoint = "https://oauth2.googleapis.com/token",
                        ExtraParams = new()
                        {
                            { GPAOAuthConstants.GRANT_TYPE_KEY, GPAOAuthConstants.GRANT_TYPE_AUTH_CODE_VALUE }
                        }
                    },
                GPAAuthEnum.OAuthProvider.GOOGLE_LOGIN_MID =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "Google MID",
                        RedirectUri = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"],
                        ClientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                        Scope = GPAOAuthConstants.SCOPE_VALUE,
                        ResponseType = GPAOAuthConstants.RESPONSE_TYPE_CODE_VALUE,
                        AuthorizationEndpoint = GPAOAuthConstants.AUTH_ENPOINT,
                        TokenEndpoint = GPAOAuthConstants.TOKEN_ENPOINT,
                        ExtraParams = new()
                        {
                            { GPAOAuthConstants.ACCESS_TYPE_KEY, GPAOAuthConstants.ACCESS_TYPE_OFFLIINE_VALUE },
                            { GPAOAuthConstants.PROMPT_KEY, GPAOAuthConstants.PROMPT_LOGIN_VALUE },
                            { GPAOAuthConstants.KC_LOCALE_IDP_HINT, GPAOAuthConstants.KC_LOCALE_IDP_HINT_GOOGLE_VALUE },
                            { GPAOAuthConstants.KC_PROMPT, GPAOAuthConstants.PROMPT_SHARE_INFO_VALUE },
                        }
                    },
                GPAAuthEnum.OAuthProvider.VNEID_LOGIN =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "VNeID",
                        RedirectUri = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"],
                        ClientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                        Scope = GPAOAuthConstants.SCOPE_VALUE,
                        ResponseType = GPAOAuthConstants.RESPONSE_TYPE_CODE_VALUE,
                        AuthorizationEndpoint = GPAOAuthConstants.AUTH_ENPOINT,
                        TokenEndpoint = GPAOAuthConstants.TOKEN_ENPOINT,
                        ExtraParams = new()
                        {
                            { GPAOAuthConstants.ACCESS_TYPE_KEY, GPAOAuthConstants.ACCESS_TYPE_OFFLIINE_VALUE },
                            { GPAOAuthConstants.PROMPT_KEY, GPAOAuthConstants.PROMPT_LOGIN_VALUE },
                            { GPAOAuthConstants.KC_LOCALE_IDP_HINT, GPAOAuthConstants.KC_LOCALE_IDP_HINT_VNEID_VALUE },
                            { GPAOAuthConstants.MAX_AGE_KEY, GPAOAuthConstants.MAX_AGE_VALUE }
                        }
                    },
                GPAAuthEnum.OAuthProvider.MID_LOGIN =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "TelvaLio",
                        Scope = GPAOAuthConstants.SCOPE_VALUE,
                        ResponseType = GPAOAuthConstants.RESPONSE_TYPE_CODE_VALUE,
                        RedirectUri = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"],
                        ClientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                        AuthorizationEndpoint = GPAOAuthConstants.AUTH_ENPOINT,
                        TokenEndpoint = GPAOAuthConstants.TOKEN_ENPOINT,
                        ExtraParams = new()
                        {
                         { GPAOAuthConstants.PROMPT_KEY, GPAOAuthConstants.PROMPT_LOGIN_VALUE },
                         { GPAOAuthConstants.KC_PROMPT, GPAOAuthConstants.PROMPT_SHARE_INFO_VALUE }
                        }
                    },
                GPAAuthEnum.OAuthProvider.MID_SIGN_UP =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "TelvaLio SING UP",
                        Scope = GPAOAuthConstants.SCOPE_VALUE,
                        ResponseType = GPAOAuthConstants.RESPONSE_TYPE_CODE_VALUE,
                        RedirectUri = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"],
                        ClientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                        SignUpEndpoint = GPAOAuthConstants.SIGN_UP_ENPOINT,
                        ExtraParams = new()
                        {
                            { GPAOAuthConstants.KC_PROMPT, GPAOAuthConstants.PROMPT_SHARE_INFO_VALUE }
                        }
                    },
                GPAAuthEnum.OAuthProvider.MID_SHARE_INFO =>
                    new GPAOAuth2ProviderConfig
                    {
                        Name = "TelvaLio SHARE INFO",
                        Scope = GPAOAuthConstants.SCOPE_VALUE,
                        ResponseType = GPAOAuthConstants.RESPONSE_TYPE_CODE_VALUE,
                        RedirectUri = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"],
                        ClientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive,
                        ShareInfoEndpoint = GPAOAuthConstants.AUTH_ENPOINT,
                        ExtraParams = new()
                        {
                            { GPAOAuthConstants.PROMPT_KEY, GPAOAuthConstants.PROMPT_LOGIN_SHARE_INFO_VALUE }
                        }
                    },
                _ =>
                throw new System.NotImplementedException($"INVALID SSO PROVIDER {provider}")
            };
        }
    }
}
