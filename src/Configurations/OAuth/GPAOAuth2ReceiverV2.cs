/*
 * Runs an OAuth2 authorization-code login for the desktop app and manages the resulting session.
 * GetAuthorizationCodeAsync opens the authorization URL in the browser and waits for a deep-link
 * callback to supply the code. GetTokenAsync then exchanges that code, and
 * GetTokenByRefreshTokenAsync exchanges a refresh token, both at the token endpoint; a successful
 * token goes to SaveAndLoadSessionAsync, which prepares agent config and replaces the shared
 * session held by GPASessionService. The user, citizen-check and auto-sync methods send the
 * session's access token as the Authorization header and report outcomes through IsSuccess,
 * IsExpiredRefreshToken and IsDisconnectedInternet flags on the returned objects. The logout
 * methods delete the session on success and then run LogoutVNeIDAsync, which may open a second
 * logout URL and always closes the loading indicator.
 */
using ValleVia.API;
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Request.Normal.Keycloak;
using ValleVia.API.Response.Normal.Keycloak;
using ValleVia.Configurations.Api;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.VCSP;
using ValleVia.ViewModels.Controls.Auth.Login;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using ContentType = ValleVia.Enums.GPAAPIEnum.ContentType;
using UrlParamMode = ValleVia.Enums.GPAAPIEnum.UrlParamMode;
using MessageType = ValleVia.Enums.GPAMVVMEnum.MessageType;
using CommunityToolkit.Mvvm.Messaging;

namespace ValleVia.Configurations.OAuth
{
    /// <summary>
    /// Process-wide singleton reached through Instance. The loading indicator is shared across
    /// methods: it is shown in one call and closed in a later one, so the order in which callers
    /// run these methods matters.
    /// </summary>
    public class GPAOAuth2ReceiverV2 : CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAOAuth2ReceiverV2)));

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, thread-safely, on the first
        /// read of Instance.
        /// </summary>
        private static readonly Lazy<GPAOAuth2ReceiverV2> _instance = new(() => new GPAOAuth2ReceiverV2());
        /// <summary>
        /// Shared browser helper, used to open the authorization URL and the optional second logout
        /// URL.
        /// </summary>
        public readonly GPAWebBrowserHelper _webBrowserHelper = GPAWebBrowserHelper.Instance;

        public string RedirectUri { get => this.RedirectUriConst; }

        /// <summary>
        /// Read once from the configured Endpoints map when the singleton is built, so later
        /// configuration changes are not seen here.
        /// </summary>
        private string RedirectUriConst = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"];

        public static GPAOAuth2ReceiverV2 Instance => _instance.Value;

        /// <summary>
        /// Private, so the instance can only be obtained through Instance.
        /// </summary>
        private GPAOAuth2ReceiverV2()
        {
        }

        #region API OAUTH METHOD
        /// <summary>
        /// Returns a (code, ui_locales) pair that comes from the deep-link callback. If authEnpoint
        /// is null or empty, no browser is opened, but the method still waits for a callback
        /// started some other way. On an exception it returns two empty strings, so callers should
        /// check for an empty code.
        /// </summary>
        public async Task<(string code, string ui_locales)> GetAuthorizationCodeAsync(string authEnpoint)
        {
            try
            {
                if (!string.IsNullOrEmpty(authEnpoint))
                {
                    this.Logger.Debug($"REDIRECT URI = {this.RedirectUriConst}");

                    // Hands the authorization URL to the system browser. The login result comes
                    // back later through the deep link, not through this call.
                    this._webBrowserHelper.OpenUrl(authEnpoint);
                }

                // WAITING FOR DEEPLINK CALLBACK
                var tcs = new TaskCompletionSource<(string code, string ui_locales)>();

                // The deep-link service is expected to complete tcs. The await below has no
                // timeout or cancellation, so it only finishes when that happens.
                GPADeepLinkService.RegisterWaiter(tcs);

                var result = await tcs.Task;

                // Shows the loading indicator for the token exchange that normally follows.
                // GetTokenAsync closes it in its finally block.
                await GPAHelper.ShowLoadingAsync(0);

                return result;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                // Closes the indicator here because the failed flow will not reach GetTokenAsync's
                // finally.
                await GPAHelper.CloseLoadingAsync();

                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Exchanges an authorization code for tokens and stores them as the session. It returns
        /// null when the response is null or empty, when the status is not successful, when the
        /// body deserializes to null, or when an exception occurs.
        /// </summary>
        public async Task<GPAKeycloakTokenObj> GetTokenAsync(string authCode)
        {
            try
            {
                var clientId = string.Empty;

                clientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive;

                // Sent form-url-encoded, as the token endpoint of the OAuth2 standard expects.
                var reqBody = new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" },
                    { "client_id", clientId },
                    { "scope", "openid profile vneid_token identity address" },
                    { "code", authCode },
                };

                // The UI language from the INI file chooses the lang suffix on the redirect URI. A
                // missing or empty value counts as en-US.
                var currentLang = GPAIniService.Instance.GetValue("APP", "LANG");
                if (string.IsNullOrEmpty(currentLang))
                {
                    currentLang = "en-US";
                }

                // Only the exact string "en-US" maps to "en"; any other value maps to "vi", for
                // example "vi-VN" or "fr-FR".
                var localeAPI = currentLang == "en-US" ? "en" : "vi";

                // Under OAuth2, the redirect_uri in a code exchange must equal the one sent with
                // the authorization request, including this lang query. For example, en-US gives
                // "...?lang=en".
                var redirectUri = $"{GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLinkHostedLive"]}?lang={localeAPI}";

                reqBody.Add("redirect_uri", redirectUri);

                var response = await GPAConnectionNormal.Instance.PostAsync(GPAOAuthConstants.TOKEN_ENPOINT, reqBody, ContentType.FORM_URL_ENCODED);
                if (response != null && !string.IsNullOrEmpty(response.RawResponse))
                {
                    if (response.IsSuccess)
                    {
                        this.Logger.Warn($"GET TOKEN STATUS CODE {(int)response.StatusCode}-{response.StatusCode}");

                        var tokenObj = JsonConvert.DeserializeObject<GPAKeycloakTokenObj>(response.RawResponse);
                        if (tokenObj != null)
                        {
                            // Stores the token with its type prefix. For example, TokenType
                            // "Bearer" and AccessToken "abc" become "Bearer abc". Everything saved
                            // to the session after this carries the combined form.
                            tokenObj.AccessToken = $"{tokenObj?.TokenType} {tokenObj?.AccessToken}";
                        }

                        this.Logger.Debug($"[Keycloak] ACCESS TOKEN RECEIVED = {!string.IsNullOrEmpty(tokenObj?.AccessToken)}");
                        this.Logger.Debug($"[Keycloak] REFRESSH TOKEN RECEIVED = {!string.IsNullOrEmpty(tokenObj?.RefreshToken)}");

                        if (tokenObj != null)
                        {
                            // The token is saved as a renewal even on first login, so LoadSession
                            // receives isRenewalToken true on both paths.
                            await this.SaveAndLoadSessionAsync(tokenObj, isRenewalToken: true);
                        }

                        return tokenObj;
                    }
                    else
                    {
                        // Non-success responses are logged with their body, and the method then
                        // falls through to return null.
                        this.Logger.Warn($"GET TOKEN STATUS CODE {(int)response.StatusCode}-{response.StatusCode}/{response.RawResponse}");
                    }
                }

                return default;
            }
            catch (JsonException jsonEx)
            {
                this.Logger.Error(jsonEx);

                return default;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return default;
            }
            finally
            {
                // Runs on every path, including early returns and caught exceptions, so the
                // indicator shown by GetAuthorizationCodeAsync is always closed.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// The return type is object because the result varies. On success it is the
        /// GPAKeycloakTokenObj. On a non-success response with a body it is that response object.
        /// Otherwise it is null. Callers must type-check the result.
        /// </summary>
        public async Task<object> GetTokenByRefreshTokenAsync(string refreshToken)
        {
            try
            {
                var clientId = string.Empty;

                clientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive;

                // Same form layout as GetTokenAsync, but with the refresh_token grant and no
                // redirect_uri.
                var reqBody = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "client_id", clientId },
                    { "scope", "openid profile vneid_token identity address" },
                    { "refresh_token", refreshToken },
                };

                var response = await GPAConnectionNormal.Instance.PostAsync(GPAOAuthConstants.TOKEN_ENPOINT, reqBody, ContentType.FORM_URL_ENCODED);
                if (response != null && !string.IsNullOrEmpty(response.RawResponse))
                {
                    if (response.IsSuccess)
                    {
                        this.Logger.Warn($"GET TOKEN BY REFRESH TOKEN STATUS CODE {(int)response.StatusCode}-{response.StatusCode}");

                        var tokenObj = JsonConvert.DeserializeObject<GPAKeycloakTokenObj>(response.RawResponse);
                        if (tokenObj != null)
                        {
                            tokenObj.AccessToken = $"{tokenObj?.TokenType} {tokenObj?.AccessToken}";
                        }

                        if (tokenObj != null)
                        {
                            await this.SaveAndLoadSessionAsync(tokenObj, isRenewalToken: true);
                        }
                        
                        // GỬI HANDLER ON RENEWAL
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new Services.GPAMessageViewModelService(MessageType.RenewalSessionAccessToken, (object?)GPASessionService.Instance.SessionLoaded ?? new object()));

                        return tokenObj;
                    }
                    else
                    {
                        this.Logger.Warn($"GET TOKEN BY REFRESH TOKEN STATUS CODE {(int)response.StatusCode}-{response.StatusCode}/{response.RawResponse}");

                        // Tells subscribers the renewal failed and passes along the failed
                        // response.
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new Services.GPAMessageViewModelService(MessageType.RenewalSessionAccessTokenFailed, response ?? new object()));

                        return response;
                    }
                }

                return default;
            }
            catch (JsonException jsonEx)
            {
                this.Logger.Error(jsonEx);

                return default;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return default;
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Returns true when the token should be treated as expired. The check uses the server's
        /// clock from the system-info call instead of the local clock. The type argument only
        /// labels log lines and defaults to this class.
        /// </summary>
        public async Task<bool> CheckExpireTokenAsync(string token, Type type = null)
        {
            try
            {
                if (type == null)
                    type = this.GetType();

                // The JWT typ claim is read only for log labels. An unparsable token gives an
                // empty label here and is caught by the exp check below.
                var tokenType = GPAJwtHelper.Parse(token)?.Typ ?? string.Empty;

                var respSystemInfo = await GPAAPIManagement.Workflow.Instance.GetInfoServiceAsync(false);
                if (respSystemInfo == null || !respSystemInfo.IsSuccess)
                {
                    this.Logger.Error($"[{type.Name}] SYSTEM INFO FAIL - ASSUME TOKEN EXPIRED");
                    // When the system-info call fails, this branch returns false (not expired).
                    // The branches below return true.
                    return false;
                }

                var serverTimeRaw = respSystemInfo.Timestamp;
                if (string.IsNullOrEmpty(serverTimeRaw))
                {
                    this.Logger.Error($"[{type.Name}-{tokenType}] SERVER TIME NULL - ASSUME TOKEN EXPIRED");
                    return true; // treat as expired
                }

                var serverDT = GPADateTimeHelper.ParseISOUtcToGMT7(serverTimeRaw);
                if (serverDT == null)
                {
                    this.Logger.Error($"[{type.Name}-{tokenType}] CAN'T PARSE SERVER TIME - ASSUME TOKEN EXPIRED");
                    return true;
                }

                var tokenExpStr = GPAJwtHelper.Parse(token)?.ExpDate;
                if (tokenExpStr == null)
                {
                    this.Logger.Error($"[{type.Name}-{tokenType}] CAN'T PARSE TOKEN EXP - TOKEN INVALID");
                    return true;
                }

                // Subtracts 60 seconds so a token about to expire is already counted as expired.
                // For example, exp 10:00:00 gives 09:59:00; with server time 09:59:30, 09:59:00 <=
                // 09:59:30, so the token is expired.
                var safeTokenExp = tokenExpStr.Value.AddSeconds(-60); // -60s
                bool isExpired = safeTokenExp <= serverDT.Value;

                this.Logger.Debug($"[{type.Name}-{tokenType}] TOKEN EXPIRED = {isExpired}");

                if (isExpired)
                {
                    this.Logger.Error($"[{type.Name}-{tokenType}] TOKEN EXPIRED = {isExpired}");
                }

                return isExpired;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                // Any exception while checking is reported as expired.
                return true;
            }
        }

        /// <summary>
        /// Loads the profile with the session token and then asks the citizen-pid check whether the
        /// identity is already shared. isShowLoading is written to the shared connection and is not
        /// reset here, so it also affects later calls.
        /// </summary>
        public async Task<GPAKeycloakUserInfoObj> GetUserInfoAsync(bool isShowLoading = true)
        {
            try
            {
                GPAConnectionNormal.Instance.ShowLoading = isShowLoading;

                var headers = new Dictionary<string, string>
                {
                    { "Authorization", GPASessionService.Instance.AccessTokenWithType }
                };

                var response = await GPAConnectionNormal.Instance.CallApiAsync<GPAKeycloakUserInfoObj>(GPAOAuthConstants.USER_INFO_ENPOINT, headers: headers);
                // An expired refresh token is checked first, so callers can tell it apart from
                // other failures and send the user to log in again.
                if (response.IsExpiredRefreshToken)
                {
                    return new GPAKeycloakUserInfoObj()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = true,
                    };
                }

                if (!response.IsSuccess || response.Data == null)
                {
                    return new GPAKeycloakUserInfoObj()
                    {
                        IsSuccess = false,
                        IsDisconnectedInternet = response.IsDisconnectedInternet,
                    };
                }

                var userInfo = response.Data;
                userInfo.IsSuccess = true;

                // CitizenPid is null when the profile has no Identity, and the check is still
                // called. If the check fails, IsSharedVNeID keeps whatever value came from the
                // profile response.
                var checkVneIDResp = await this.CheckVneidCitizenPidAsync(new GPAKeycloakCheckUserObj()
                {
                    CitizenPid = userInfo.Identity?.CitizenPid
                });

                if (checkVneIDResp != null && checkVneIDResp.IsSuccess)
                {
                    userInfo.IsSharedVNeID = checkVneIDResp.AlreadyShared;
                }

                return userInfo;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return new GPAKeycloakUserInfoObj()
                {
                    IsSuccess = false,
                };
            }
            finally
            {
            }
        }

        public async Task<GPAKeycloakBaseObj> UpdateUserAsync(GPAKeycloakUpdateUserDataReq updateUserDataReq)
        {
            // The user id goes into the URL as a path segment, taken from the Sub of the shared
            // login user info. There is no try block, so exceptions reach the caller.
            var endpoint = GPAAPIConfigurationsHelper.Keycloak("UserUpdate", mode: UrlParamMode.SLASH, (name: "id", value: GPAMainLoginViewModel.SharedKeycloakUserInfo?.Sub));
            var headers = new Dictionary<string, string>
            {
                { "Authorization", GPASessionService.Instance.AccessTokenWithType }
            };

            var response = await GPAConnectionNormal.Instance.CallApiAsync<object>(endpoint, ContentType.JSON, Enums.GPAAPIEnum.HttpMethod.PATCH, updateUserDataReq, headers);
            // Only the status flags are returned; the response body is discarded.
            return new GPAKeycloakBaseObj() // KHÔNG CẦN CLONE CAUSE ĐÃ NEW RETURN NEW DATA
            {
                IsSuccess = response.IsSuccess,
                IsExpiredRefreshToken = response.IsExpiredRefreshToken,
                IsDisconnectedInternet = response.IsDisconnectedInternet
            };
        }

        /// <summary>
        /// Asks the server whether an email or ID card number is already in use. There is no try
        /// block, so exceptions propagate.
        /// </summary>
        public async Task<GPAKeycloakBaseObj> CheckUserAsync(GPAKeycloakCheckUserObj checkUserObj)
        {
            var headers = new Dictionary<string, string>
            {
                { "Authorization", GPASessionService.Instance.AccessTokenWithType }
            };

            var response = await GPAConnectionNormal.Instance.CallApiAsync<object>(GPAOAuthConstants.USER_CHECK_ENPOINT, ContentType.JSON, Enums.GPAAPIEnum.HttpMethod.POST, checkUserObj, headers);

            var result = new GPAKeycloakBaseObj()
            {
                // KHÔNG CẦN CLONE CAUSE ĐÃ NEW RETURN NEW DATA
                IsSuccess = response.IsSuccess,
                IsExpiredRefreshToken = response.IsExpiredRefreshToken,
                IsDisconnectedInternet = response.IsDisconnectedInternet
            };

            if (!response.IsSuccess)
            {
                // Only a 409 Conflict sets a message. The text depends on IsCheckEmail: the
                // email-exists text when true, the ID-card-exists text when false. Other failures
                // leave Message unset.
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    result.Message = checkUserObj.IsCheckEmail ? GPALanguageService.Instance.GetValue("MsgEmailExisted") : GPALanguageService.Instance.GetValue("MsgIdCardNumberExisted");
                }
            }

            return result;
        }

        /// <summary>
        /// Because the attribute's error flag is true, any call to this method is a compile error.
        /// The message names GetInfoServiceAsync as the replacement.
        /// </summary>
        [Obsolete("This method is deprecated. Use GPAAPIManagement.Workflow.Instance.GetInfoServiceAsync() instead.", true)]
        public async Task<GPAKeycloakSystemInfoDataResp> GetSystemInfoAsync()
        {
            try
            {
                // Turns off the connection's internet-check message for this call; the finally
                // block turns it back on.
                GPAConnectionNormal.Instance.ShowMsgCheckInternet = false;

                // One retry with a 60-second timeout.
                var response = await GPAConnectionNormal.Instance.GetAsync(GPAOAuthConstants.GET_SYSTEM_INFO, retryCount: 1, timeout: TimeSpan.FromSeconds(60));
                if (response == null)
                {
                    this.Logger.Error("CAN'T GET SYSTEM INFO CAUSE RESP IS NULL");

                    return new GPAKeycloakSystemInfoDataResp()
                    {
                        IsSuccess = false,
                    };
                }

                if (!response.IsSuccess || string.IsNullOrEmpty(response.RawResponse))
                {
                    this.Logger.Error($"GET SYSTEM INFO FAILED {(int)response.StatusCode}-{response.StatusCode}/{response.RawResponse ?? string.Empty}");

                    return new GPAKeycloakSystemInfoDataResp()
                    {
                        IsSuccess = false,
                        IsDisconnectedInternet = response.IsDisconnectedInternet,
                    };
                }

                var result = JsonConvert.DeserializeObject<GPAKeycloakSystemInfoDataResp>(response.RawResponse);
                if (result != null)
                {
                    result.IsSuccess = true;
                }

                // A body that deserializes to null produces an empty object whose IsSuccess keeps
                // its default value.
                return result ?? new GPAKeycloakSystemInfoDataResp();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return new GPAKeycloakSystemInfoDataResp()
                {
                    IsSuccess = false,
                };
            }
            finally
            {
                if (GPAConnectionNormal.Instance != null)
                {
                    GPAConnectionNormal.Instance.ShowMsgCheckInternet = true;
                }
            }
        }

        /// <summary>
        /// Returns null on an exception. This differs from an API failure, which returns an object
        /// with IsSuccess false.
        /// </summary>
        public async Task<GPAKeycloakCheckCitizenPidDataResp> CheckVneidCitizenPidAsync(GPAKeycloakCheckUserObj checkUserObj)
        {
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", GPASessionService.Instance.AccessTokenWithType }
                };

                var response = await GPAConnectionNormal.Instance.CallApiAsync<GPAKeycloakCheckCitizenPidDataResp>(GPAOAuthConstants.VNEID_CITIZEN_CHECK_ENPOINT, ContentType.JSON, Enums.GPAAPIEnum.HttpMethod.POST, checkUserObj, headers);
                // Expired refresh token is checked before the general failure, as in
                // GetUserInfoAsync.
                if (response.IsExpiredRefreshToken)
                {
                    return new GPAKeycloakCheckCitizenPidDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = true
                    };
                }

                if (response.Data == null || !response.IsSuccess)
                {
                    return new GPAKeycloakCheckCitizenPidDataResp()
                    {
                        IsSuccess = false,
                        IsDisconnectedInternet = response.IsDisconnectedInternet
                    };
                }

                var checkCitizenPidDataResp = response.Data;
                checkCitizenPidDataResp.IsSuccess = true;

                return checkCitizenPidDataResp;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Asks the server to auto-sync citizen data without showing the loading indicator.
        /// ShowLoading on the shared connection stays false after this call. Returns null on an
        /// exception.
        /// </summary>
        public async Task<GPAKeycloakAutoUpdateCitizenDataResp> AutoUpdateUserAsync(GPAKeycloakCheckUserObj checkUserObj)
        {
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", GPASessionService.Instance.AccessTokenWithType },
                };

                GPAConnectionNormal.Instance.ShowLoading = false;

                var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                var response = await GPAConnectionNormal.Instance.CallApiAsync<GPAKeycloakAutoUpdateCitizenDataResp>(GPAOAuthConstants.VNEID_CITIZEN_AUTO_SYNC_ENPOINT, ContentType.JSON, Enums.GPAAPIEnum.HttpMethod.POST, checkUserObj, headers);
                if (response.IsExpiredRefreshToken)
                {
                    return new GPAKeycloakAutoUpdateCitizenDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = true
                    };
                }

                // Only a missing body produces a new failure object here.
                if (response.Data == null)
                {
                    return new GPAKeycloakAutoUpdateCitizenDataResp()
                    {
                        IsSuccess = false,
                        IsDisconnectedInternet = response.IsDisconnectedInternet
                    };
                }

                // A non-success response that still has a body returns the server's own data, so
                // its details reach the caller. The connection flags are copied onto it, and
                // IsSuccess keeps whatever the body set.
                if (!response.IsSuccess)
                {
                    response.Data.IsExpiredRefreshToken = response.IsExpiredRefreshToken;
                    response.Data.IsDisconnectedInternet = response.IsDisconnectedInternet;

                    return response.Data;
                }

                var checkCitizenPidDataResp = response.Data;
                checkCitizenPidDataResp.IsSuccess = true;

                return checkCitizenPidDataResp;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// GETs the current auto-sync status. It follows the same flag mapping as
        /// CheckVneidCitizenPidAsync and returns null on an exception.
        /// </summary>
        public async Task<GPAKeycloakAutoUpdateCitizenDataResp> GetStatusAutoUpdateUserAsync()
        {
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", GPASessionService.Instance.AccessTokenWithType },
                };

                GPAConnectionNormal.Instance.ShowLoading = false;

                var response = await GPAConnectionNormal.Instance.CallApiAsync<GPAKeycloakAutoUpdateCitizenDataResp>(GPAOAuthConstants.VNEID_CITIZEN_GET_STATUS_AUTO_SYNC_ENPOINT, ContentType.JSON, Enums.GPAAPIEnum.HttpMethod.GET, headers: headers);
                if (response.IsExpiredRefreshToken)
                {
                    return new GPAKeycloakAutoUpdateCitizenDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = true
                    };
                }

                if (response.Data == null || !response.IsSuccess)
                {
                    return new GPAKeycloakAutoUpdateCitizenDataResp()
                    {
                        IsSuccess = false,
                        IsDisconnectedInternet = response.IsDisconnectedInternet
                    };
                }

                var checkCitizenPidDataResp = response.Data;
                checkCitizenPidDataResp.IsSuccess = true;

                return checkCitizenPidDataResp;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Revokes the refresh token at the logout endpoint. isUseCfg chooses where the token comes
        /// from: the VCSP config when true, the loaded session when false. Returns IsSuccess true
        /// only when the call succeeds.
        /// </summary>
        public async Task<GPAKeycloakBaseObj> LogoutAsync(bool isUseCfg = false, bool isLogoutVneID = false)
        {
            var keycloakBaseObj = new GPAKeycloakBaseObj();

            try
            {
                var clientId = string.Empty;

                clientId = GPAAPIConfigurations.Instance.Keycloak.ClientIdLive;

                // The indicator shown here is closed by LogoutVNeIDAsync, which the finally block
                // below calls.
                await GPAHelper.ShowLoadingAsync(0);

                var headers = new Dictionary<string, string>
                {
                    { "Authorization", GPASessionService.Instance.AccessTokenWithType }
                };

                var reqBody = new Dictionary<string, string>
                {
                    { "client_id", clientId },
                    { "refresh_token", isUseCfg ? GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken : GPASessionService.Instance.SessionLoaded?.Token?.RefreshToken },
                };

                this.Logger.Debug($"LOGOUT CLIENT ID = {clientId}");

                // With no refresh token, no request is sent and failure is returned. The finally
                // block still runs.
                if (string.IsNullOrEmpty(reqBody.GetValueOrDefault("refresh_token")))
                {
                    this.Logger.Error("CAN'T CALL LOGOUT CAUSE MISSING REQ PARAM");

                    keycloakBaseObj.IsSuccess = false;
                    return keycloakBaseObj;
                }

                var taskLogout = await GPAConnectionNormal.Instance.PostAsync(GPAOAuthConstants.LOGOUT_ENPOINT, reqBody, ContentType.FORM_URL_ENCODED, headers);
                if (taskLogout != null)
                {
                    try
                    {
                        this.Logger.Debug($"CALLED {GPAOAuthConstants.LOGOUT_ENPOINT} - {taskLogout.StatusCode}/{(int)taskLogout.StatusCode}");

                        if (taskLogout.IsSuccess)
                        {
                            // The local session is deleted only after the server confirms the
                            // logout. On failure the session stays.
                            GPASessionService.Instance.DeleteSession();
                            keycloakBaseObj.IsSuccess = true;

                            return keycloakBaseObj;
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        this.Logger.Error(jsonEx);
                    }
                }

                return keycloakBaseObj;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return keycloakBaseObj;
            }
            finally
            {
                // Runs on every path, including the early return. It passes isLogoutVneID through
                // and closes the loading indicator after about one second.
                await this.LogoutVNeIDAsync(isLogoutVneID);
            }
        }

        /// <summary>
        /// Logs out using the ID token from the VCSP config as the id_token_hint query parameter,
        /// with an empty POST body. A missing token returns failure without a request.
        /// </summary>
        public async Task<GPAKeycloakBaseObj> LogoutWithTokenIdAsync()
        {
            var keycloakBaseObj = new GPAKeycloakBaseObj();

            try
            {
                await GPAHelper.ShowLoadingAsync(0);

                var tokenID = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.tokenId;
                if (string.IsNullOrEmpty(tokenID))
                {
                    this.Logger.Error($"TOKEN ID IS NULL OR EMPTY CAN'T LOGOUT");

                    return keycloakBaseObj;
                }

                var endpoint = GPAAPIConfigurationsHelper.Keycloak("Logout", UrlParamMode.QUERY, ("id_token_hint", tokenID));
                var taskLogout = await GPAConnectionNormal.Instance.PostAsync(endpoint, null);
                if (taskLogout != null)
                {
                    try
                    {
                        this.Logger.Debug($"CALLED {GPAOAuthConstants.LOGOUT_ENPOINT} - {taskLogout.StatusCode}/{(int)taskLogout.StatusCode}");

                        if (taskLogout.IsSuccess)
                        {
                            GPASessionService.Instance.DeleteSession();
                            keycloakBaseObj.IsSuccess = true;
                            return keycloakBaseObj;
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        this.Logger.Error(jsonEx);
                    }
                }

                return keycloakBaseObj;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return keycloakBaseObj;
            }
            finally
            {
                // Called with its default false, so it opens no browser. It only waits about one
                // second and closes the indicator. The two lines after it add another second and
                // close the indicator again.
                await this.LogoutVNeIDAsync();

                await Task.Delay(1000);

                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Opens the second logout URL only when isAlAlwaysLogout is true and the access token in
        /// the VCSP config says it needs that logout. Every path waits about one second and then
        /// closes the loading indicator.
        /// </summary>
        public async Task<GPAKeycloakBaseObj> LogoutVNeIDAsync(bool isAlAlwaysLogout = false)
        {
            var keycloakBaseObj = new GPAKeycloakBaseObj();

            var endpoint = string.Empty;
            try
            {
                endpoint = GPAAPIConfigurations.Instance.VNeIDLogoutUrl;

                if (isAlAlwaysLogout)
                {
                    var accessToken = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.accessToken ?? string.Empty;
                    // The token comes from the VCSP config, not the loaded session. A missing
                    // token is parsed as an empty string.
                    var jwtModel = GPAJwtHelper.Parse(accessToken);
                    if (jwtModel != null)
                    {
                        this.Logger.Debug($"[KEYCLOAK] IDENTITY PROVIDER ALIAS {(string.IsNullOrEmpty(jwtModel.IdentityProviderAlias) ? "NULL" : jwtModel.IdentityProviderAlias)}");

                        if (jwtModel.NeedLogoutVNeID)
                        {
                            this._webBrowserHelper.OpenUrl(endpoint);
                        }
                    }
                }

                return keycloakBaseObj;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                // If anything above throws, the logout URL is opened whatever the flag says.
                // endpoint may still be empty if reading the configuration threw.
                this._webBrowserHelper.OpenUrl(endpoint);

                return keycloakBaseObj;
            }
            finally
            {
                await Task.Delay(1000);

                await GPAHelper.CloseLoadingAsync();
            }
        }
        #endregion

        #region SESSION METHOD
        /// <summary>
        /// Returns true when the session has no access token. Otherwise the answer comes from
        /// CheckExpireTokenAsync, including its false result when system info is unavailable. An
        /// exception here returns false.
        /// </summary>
        public async Task<bool> IsExpiredAccessToken()
        {
            try
            {
                var accessTokenLoaded = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                if (string.IsNullOrEmpty(accessTokenLoaded))
                {
                    this.Logger.Error("ACCESS TOKEN IS NULL → TREAT AS EXPIRED");
                    return true;
                }

                var isExpiredRefreshToken = await this.CheckExpireTokenAsync(accessTokenLoaded);

                return isExpiredRefreshToken;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Wraps the token in a new session object, prepares agent config, and replaces the stored
        /// session. Returns null when tokenObj is null (the stored session is left untouched) or
        /// when any step throws.
        /// </summary>
        public async Task<GPAKeycloakSessionObj> SaveAndLoadSessionAsync(GPAKeycloakTokenObj tokenObj, bool isRenewalToken = false)
        {
            if (tokenObj == null)
            {
                this.Logger.Error("CAN'T SAVE SESSION");
                return null;
            }

            try
            {
                var sessionObj = new GPAKeycloakSessionObj()
                {
                    Token = tokenObj,
                };

                // Runs the config and file work on a thread-pool thread. An exception inside is
                // rethrown at this await and ends in the catch below.
                await Task.Run(async () =>
                {
                    if (sessionObj != null)
                    {
                        // KHỞI TẠO DATA VCSP CẦN THIẾT CHO AGENT
                        var vcspConfig = GPAVCSPHelper.Instance.LoadConfig(); // EXTRA HIỆN TẠI BACKUP DỮ ZỮ LIỆU VCSP ĐÃ ĐỌC TỪ KEYCLOAK
                        // The owner info is taken from the config as it was before this call's
                        // PrepareConfig. It is only the fallback when no shared login user info
                        // exists.
                        VCSP.VcspUtils.OwnerInfo ownerInfo = null;
                        if (vcspConfig != null)
                        {
                            ownerInfo = vcspConfig.ownerInfo;
                        }

                        // The full user info from the login view model is preferred. Otherwise a
                        // minimal user is rebuilt from the saved owner's ID card number and full
                        // name. If neither exists, config is not prepared, but the session is
                        // still saved.
                        if (GPAMainLoginViewModel.SharedKeycloakUserInfo != null)
                        {
                            GPAVCSPHelper.Instance.PrepareConfig(sessionObj.Token, GPAMainLoginViewModel.SharedKeycloakUserInfo, force: true);
                        }
                        else
                        {
                            if (ownerInfo != null)
                            {
                                var userInfoObj = new GPAKeycloakUserInfoObj()
                                {
                                    Identity = new GPAKeycloakUserInfoObj.GPAKeycloakIdentity { CitizenPid = ownerInfo.idCardNumber },
                                    FullName = ownerInfo.fullName
                                };

                                GPAVCSPHelper.Instance.PrepareConfig(sessionObj.Token, userInfoObj, force: true);
                            }
                        }
                    }

                    // THỰC HIỆN LƯU VÀ LOAD FILE SESSION TOÀN CỤC DÙNG CHUNG
                    GPASessionService.Instance.DeleteSession();
                    // The steps run in order: delete, save, load. SessionLoaded reflects the new
                    // token only after LoadSession, and the renewal message in
                    // GetTokenByRefreshTokenAsync depends on that.
                    GPASessionService.Instance.SaveSession(JsonConvert.SerializeObject(sessionObj));
                    await GPASessionService.Instance.LoadSession(isRenewalToken: isRenewalToken);
                });

                // Returns the session object that was built here, not the one read back by
                // LoadSession.
                return sessionObj;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);

                return null;
            }
        }
        #endregion
    }
}
