/*
 * Collects the constants used to build OAuth and Keycloak requests: parameter and header key
 * names, their fixed values, the local callback port, and Keycloak endpoint URLs resolved through
 * GPAAPIConfigurationsHelper. The const members are fixed at compile time, while the endpoint
 * fields are computed once, when the class is first initialized.
 */
using ValleVia.Enums;
using ValleVia.Helpers;

namespace ValleVia.Constants
{
    public class GPAOAuthConstants
    {
        /// <summary>
        /// Names of query, form or header parameters. The values that go with them are grouped
        /// further down under *_VALUE names.
        /// </summary>
        public const string ACCESS_TYPE_KEY = "access_type";
        public const string AUTHORIZATION_KEY = "Authorization";
        public const string PROMPT_KEY = "prompt";
        public const string AUTH_CODE_KEY = "code";
        public const string GRANT_TYPE_KEY = "grant_type";
        public const string CLIENT_ID_KEY = "client_id";
        public const string CLIENT_SECRET_KEY = "client_secret";
        public const string MAX_AGE_KEY = "max_age";
        public const string X_CLIENT_ID_KEY = "x-client-id";
        public const string X_CLIENT_SECRET_KEY = "x-client-secret";
        public const string REDIRECT_URI_KEY = "redirect_uri";
        public const string RESPONSE_TYPE_KEY = "response_type";
        public const string REFRESH_TOKEN_KEY = "refresh_token";
        public const string SCOPE_KEY = "scope";
        public const string STATE_KEY = "state";

        public const string HL_KEY = "hl";
        public const string LANG_KEY = "lang";
        public const string THEME_KEY = "gp_theme";
        public const string LOGIN_METHOD_KEY = "gp_login_method";
        public const string PASSKEY_HINT_KEY = "gp_passkey_hint";

        /// <summary>
        /// Keys beginning with kc_ are Keycloak-specific; GPAOAuth2ProviderFactory sends
        /// kc_idp_hint and kc_prompt through ExtraParams.
        /// </summary>
        public const string UI_LOCALES_KEY = "ui_locales";
        public const string KC_LOCALE = "kc_locale";
        public const string KC_LOCALE_IDP_HINT = "kc_idp_hint";
        public const string KC_ACTION = "kc_action";
        public const string KC_PROMPT = "kc_prompt";

        public const string GRANT_TYPE_AUTH_CODE_VALUE = "authorization_code";
        public const string GRANT_TYPE_CLIENT_CREDENTIALS_VALUE = "client_credentials";
        /// <summary>
        /// OAuth splits scope on spaces, so all five entries are requested together.
        /// </summary>
        public const string SCOPE_VALUE = "openid profile vneid_token identity address";
        public const string RESPONSE_TYPE_CODE_VALUE = "code";

        public const string PROMPT_LOGIN_VALUE = "login";
        /// <summary>
        /// Two prompt values joined by a space, which OpenID Connect accepts in one prompt
        /// parameter.
        /// </summary>
        public const string PROMPT_LOGIN_SHARE_INFO_VALUE = "login share_info";
        public const string PROMPT_SHARE_INFO_VALUE = "share_info";

        public const string KC_LOCALE_IDP_HINT_GOOGLE_VALUE = "google";
        public const string KC_LOCALE_IDP_HINT_VNEID_VALUE = "vneid";

        public const string ACCESS_TYPE_OFFLIINE_VALUE = "offline";
        /// <summary>
        /// In OpenID Connect, a max_age of 0 makes the server require a fresh login instead of
        /// reusing a session.
        /// </summary>
        public const string MAX_AGE_VALUE = "0";
        public const string KC_KC_ACTION_VALUE = "logout";
        public const string LOGIN_METHOD_PASSKEY_VALUE = "passkey";
        public const string PASSKEY_HINT_VALUE = "hybrid";

        public const int URL_LOCAL_PORT_RECEIVER = 2609;

        /// <summary>
        /// Each value is looked up by key during type initialization, so a failing lookup surfaces
        /// as a TypeInitializationException on first use of the class.
        /// </summary>
        public static readonly string SIGN_UP_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("SignUp");
        public static readonly string AUTH_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("Auth");
        public static readonly string TOKEN_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("Token");
        public static readonly string LOGOUT_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("Logout");
        public static readonly string USER_INFO_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("UserInfo");
        public static readonly string USER_CHECK_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("UserCheck");
        public static readonly string GET_SYSTEM_INFO = GPAAPIConfigurationsHelper.Keycloak("SystemInfo");
        public static readonly string VNEID_CITIZEN_CHECK_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("VneidCitizenCheck");
        public static readonly string VNEID_CITIZEN_AUTO_SYNC_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("VneidCitizenAutoSync");
        public static readonly string VNEID_CITIZEN_GET_STATUS_AUTO_SYNC_ENPOINT = GPAAPIConfigurationsHelper.Keycloak("VneidCitizenGetStatusAutoSync");
    }
}
