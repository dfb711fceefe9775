/*
 * Fluent builder that assembles OAuth2 authorization, sign-up and share-info URLs from a provider
 * config plus per-request state, language, theme and redirect port. The With methods only store
 * values on the instance. One of the three Build methods then assembles the query in the same
 * order and differs only in the endpoint, except that the share-info URL omits gp_theme. Stored
 * values persist, so repeated Build calls reuse them.
 */
using ValleVia.Configurations.OAuth;
using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValleVia.Configurations.OAuth
{
    public class GPAOAuth2UrlBuilder
    {

        private readonly GPAOAuth2ProviderConfig _config;
        private string _state;
        private string _language;
        private string _theme;
        private string _redirectProt;

        public GPAOAuth2UrlBuilder(GPAOAuth2ProviderConfig config)
        {
            _config = config;
        }

        public GPAOAuth2UrlBuilder WithState(string state)
        {
            _state = state;
            return this;
        }

        public GPAOAuth2UrlBuilder WithLanguage(string langCode)
        {
            _language = langCode;
            return this;
        }

        public GPAOAuth2UrlBuilder WithLanguageFromService()
        {
            // Takes only the two-letter language of the current culture, so vi-VN becomes "vi".
            _language = GPALanguageService.Instance.CurrentCulture.TwoLetterISOLanguageName;
            return this;
        }

        public GPAOAuth2UrlBuilder WithThemeFromService()
        {
            // Starts from "light" and switches only when the INI THEME value is exactly "Dark".
            // Lowercase "dark" or any other value keeps "light".
            _theme = "light";

            string theme = GPAIniService.Instance.GetValue("APP", "THEME");
            if (!string.IsNullOrEmpty(theme))
            {
                switch (theme)
                {
                    case "Dark":
                        _theme = "dark";
                        break;
                    default: break;
                }
            }

            return this;
        }

        public GPAOAuth2UrlBuilder WithRedirectPort(int port)
        {
            // Stored as text, so 5000 becomes "5000" for the localhost redirect.
            _redirectProt = port.ToString();
            return this;
        }

        public string Build()
        {

            var queryDict = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(_config.ClientId))
                queryDict["client_id"] = _config.ClientId;

            if (!string.IsNullOrEmpty(_config.RedirectUri))
                queryDict["redirect_uri"] = _config.RedirectUri;

            if (!string.IsNullOrEmpty(_config.ResponseType))
                queryDict["response_type"] = _config.ResponseType;

            if (!string.IsNullOrEmpty(_config.Scope))
                queryDict["scope"] = _config.Scope;

            if (!string.IsNullOrEmpty(_config.AccessType))
                queryDict["access_type"] = _config.AccessType;

            if (!string.IsNullOrEmpty(_config.Prompt))
                queryDict["prompt"] = _config.Prompt;

            if (!string.IsNullOrEmpty(_state))
                queryDict["state"] = _state;

            // The language goes out under three parameter names and is also appended to the
            // redirect as ?lang=. With no RedirectUri configured, redirect_uri becomes just
            // "?lang=vi".
            if (!string.IsNullOrEmpty(_language))
            {
                queryDict["hl"] = _language;          // Google
                queryDict["ui_locales"] = _language;  // Auth0
                queryDict["kc_locale"] = _language;   // eID

                queryDict["redirect_uri"] = _config.RedirectUri + "?lang=" + _language;
            }

            // gp_theme depends on Prompt being set, not on a theme having been chosen.
            if (!string.IsNullOrEmpty(_config.Prompt))
                queryDict["gp_theme"] = _theme;

            ///// Desktop require redirect localhost
            if (!string.IsNullOrEmpty(_redirectProt))
            {
                queryDict["redirect_uri"] = "http://localhost:" + _redirectProt;
            }

            // default request param
            foreach (var kvp in _config.ExtraParams)
            {
                // Provider defaults are applied last and can overwrite any key above, including
                // state and redirect_uri.
                queryDict[kvp.Key] = kvp.Value;
            }

            var queryString = string.Join("&", queryDict.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value)}"));

            string final = _config.AuthorizationEndpoint + "?" + queryString;

            return final;
        }

        /// <summary>
        /// Same assembly and precedence as Build, aimed at SignUpEndpoint.
        /// </summary>
        public string BuildSignUp()
        {

            var queryDict = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(_config.ClientId))
                queryDict["client_id"] = _config.ClientId;

            if (!string.IsNullOrEmpty(_config.RedirectUri))
                queryDict["redirect_uri"] = _config.RedirectUri;

            if (!string.IsNullOrEmpty(_config.ResponseType))
                queryDict["response_type"] = _config.ResponseType;

            if (!string.IsNullOrEmpty(_config.Scope))
                queryDict["scope"] = _config.Scope;

            if (!string.IsNullOrEmpty(_config.AccessType))
                queryDict["access_type"] = _config.AccessType;

            if (!string.IsNullOrEmpty(_config.Prompt))
                queryDict["prompt"] = _config.Prompt;

            if (!string.IsNullOrEmpty(_state))
                queryDict["state"] = _state;

            if (!string.IsNullOrEmpty(_language))
            {
                queryDict["hl"] = _language;          // Google
                queryDict["ui_locales"] = _language;  // Auth0
                queryDict["kc_locale"] = _language;   // eID

                queryDict["redirect_uri"] = _config.RedirectUri + "?lang=" + _language;
            }

            if (!string.IsNullOrEmpty(_config.Prompt))
                queryDict["gp_theme"] = _theme;

            ///// Desktop require redirect localhost
            if (!string.IsNullOrEmpty(_redirectProt))
            {
                queryDict["redirect_uri"] = "http://localhost:" + _redirectProt;
            }

            // default request param
            foreach (var kvp in _config.ExtraParams)
            {
                queryDict[kvp.Key] = kvp.Value;
            }

            var queryString = string.Join("&", queryDict.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value)}"));

            string final = _config.SignUpEndpoint + "?" + queryString;

            return final;
        }

        /// <summary>
        /// Uses Build's redirect_uri precedence and escaping rules, aimed at ShareInfoEndpoint.
        /// </summary>
        public string BuildShareInfo()
        {

            var queryDict = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(_config.ClientId))
                queryDict["client_id"] = _config.ClientId;

            if (!string.IsNullOrEmpty(_config.RedirectUri))
                queryDict["redirect_uri"] = _config.RedirectUri;

            if (!string.IsNullOrEmpty(_config.ResponseType))
                queryDict["response_type"] = _config.ResponseType;

            if (!string.IsNullOrEmpty(_config.Scope))
                queryDict["scope"] = _config.Scope;

            if (!string.IsNullOrEmpty(_config.AccessType))
                queryDict["access_type"] = _config.AccessType;

            if (!string.IsNullOrEmpty(_config.Prompt))
                queryDict["prompt"] = _config.Prompt;

            if (!string.IsNullOrEmpty(_state))
                queryDict["state"] = _state;

            if (!string.IsNullOrEmpty(_language))
            {
                queryDict["hl"] = _language;          // Google
                queryDict["ui_locales"] = _language;  // Auth0
                queryDict["kc_locale"] = _language;   // eID

                queryDict["redirect_uri"] = _config.RedirectUri + "?lang=" + _language;
            }

            ///// Desktop require redirect localhost
            if (!string.IsNullOrEmpty(_redirectProt))
            {
                queryDict["redirect_uri"] = "http://localhost:" + _redirectProt;
            }

            // default request param
            foreach (var kvp in _config.ExtraParams)
            {
                queryDict[kvp.Key] = kvp.Value;
            }

            var queryString = string.Join("&", queryDict.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value)}"));

            string final = _config.ShareInfoEndpoint + "?" + queryString;

            return final;
        }

    }
}
