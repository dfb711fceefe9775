/*
 * Requests the data for a TrustedSIC management web view and turns every outcome into a
 * GPATrustedSICCreateViewManagementDataResp instead of throwing. It reads the access token from
 * the loaded session and removes its type prefix. It then sends a JSON POST with the token, the UI
 * language, a token lifetime, a font size and a theme template id. The shared connection result is
 * then folded into one response object. Its IsSuccess, IsExpiredRefreshToken and
 * IsDisconnectedInternet flags tell callers what happened. An exception inside the try block is
 * logged and returned as a failed response.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using Newtonsoft.Json;
using static ValleVia.Enums.GPAAPIEnum;
using static ValleVia.Enums.GPAGUIEnum;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.TrustedSIC;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        #region TRUSTED SIC

        public partial class TrustedSIC
        {
            public async Task<GPATrustedSICCreateViewManagementDataResp> CreateViewManagementDataAsync(bool isShowLoading)
            {
                // Every branch below assigns this before the single return at the end.
                GPATrustedSICCreateViewManagementDataResp? result;

                try
                {
                    string endpoint = GPAAPIConfigurationsHelper.TrustedSIC("CreateManagementV2");

                    // The same "vi" or "en" code goes into both the header and the request body.
                    string lang = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Strips the scheme, so "Bearer abc" with TokenType "Bearer" becomes "abc",
                    // and the Authorization header carries the bare token.
                    token = token?.Replace($"{tokenType} ", string.Empty);

                    // Without a token the method returns a failure before any network call, and
                    // the expired and disconnected flags keep their defaults.
                    if (string.IsNullOrEmpty(token))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedSICCreateViewManagementDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    var header = new Dictionary<string, string>
                    {
                        { "Authorization", token },
                        { "x-language-name", lang }
                    };

                    // ExpiresIn falls back to 3600 when the session value is null or 0, so 0 gives
                    // 3600 and 7200 stays 7200.
                    var request = new GPATrustedSICCreateViewManagementDataReq()
                    {
                        View = new GPATrustedSICCreateViewManagementDataObj()
                        {
                            ExpiresIn = GPASessionService.Instance.SessionLoaded?.Token?.ExpiresIn != null
                                && GPASessionService.Instance.SessionLoaded?.Token?.ExpiresIn != 0
                                ? GPASessionService.Instance.SessionLoaded?.Token?.ExpiresIn
                                : 3600,
                            Lang = lang,
                            FontSize = 14,
                        }
                    };

                    var effectiveTheme = GPAThemeManagerService.EffectiveThemeKind;
                    // Only the LIGHT theme sends a template id; any other theme sends an empty
                    // string.
                    request.View.TemplateGUIId = effectiveTheme switch
                    {
                        ThemeKind.LIGHT => Constants.GPAAPIConstants.TrustedSICEndpoints.LIGHT_THEME_ID,
                        _ => string.Empty,
                    };

                    // Only the language header is logged here, so the token does not appear in the
                    // debug output.
                    Logger.Debug($"TRUSTED SIC CREATE URL WEBVIEW HEADER\n" +
                       $"{JsonConvert.SerializeObject(new Dictionary<string, string> { { "x-language-name", lang } }, Newtonsoft.Json.Formatting.Indented)}");

                    GPAConnectionNormalResult<GPATrustedSICCreateViewManagementDataResp> connectionResult =
                        await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedSICCreateViewManagementDataResp>(
                            endpoint,
                            /*content type*/ContentType.JSON,
                            /*http method*/ HttpMethod.POST,
                            request,
                            header,
                            isShowLoading: isShowLoading);

                    Logger.Debug($"TRUSTED SIC CREATE URL WEBVIEW RESP\n" +
                        $"{JsonConvert.SerializeObject(connectionResult, Newtonsoft.Json.Formatting.Indented)}");

                    // On success with a body, IsSuccess is forced to true, but the connection's
                    // expired and disconnected flags are not copied onto that body.
                    if (connectionResult.IsSuccess)
                    {
                        if (connectionResult.Data != null)
                        {
                            connectionResult.Data.IsSuccess = true;
                            result = connectionResult.Data;
                        }
                        else
                        {
                            // A success with no body still yields a response marked successful,
                            // carrying the connection flags.
                            result = new GPATrustedSICCreateViewManagementDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = connectionResult.IsExpiredRefreshToken,
                                IsDisconnectedInternet = connectionResult.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // On failure with a body, the server's own IsSuccess, Code and messages
                        // are kept and the connection flags are added.
                        if (connectionResult.Data != null)
                        {
                            connectionResult.Data.IsExpiredRefreshToken = connectionResult.IsExpiredRefreshToken;
                            connectionResult.Data.IsDisconnectedInternet = connectionResult.IsDisconnectedInternet;
                            result = connectionResult.Data;
                        }
                        else
                        {
                            // Data is null on this branch, so Code, Description and Message always
                            // end up as empty strings.
                            result = new GPATrustedSICCreateViewManagementDataResp()
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = connectionResult.IsExpiredRefreshToken,
                                IsDisconnectedInternet = connectionResult.IsDisconnectedInternet,
                                Code = connectionResult.Data?.Code ?? string.Empty,
                                Description = connectionResult.Data?.Description ?? string.Empty,
                                Message = connectionResult.Data?.Message ?? string.Empty,
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    result = new GPATrustedSICCreateViewManagementDataResp
                    {
                        IsSuccess = false,
                    };
                }

                return result;
            }
        }
        #endregion
    }
}
