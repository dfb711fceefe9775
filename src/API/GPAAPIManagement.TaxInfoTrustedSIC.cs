/*
 * Sends authenticated requests for a tax-code lookup and for several TrustedSIC operations (a
 * basic-auth login, credential listing, a management view link, an authorize link and hash
 * signing), and turns every outcome into a typed response object instead of an exception. Most
 * methods name their endpoint through GPAAPIConfigurationsHelper, pick "vi" or "en" from the
 * program language, and read the access token from the loaded session with its type prefix
 * removed. They then call the shared GPAConnectionNormal singleton and fold its result into the
 * response, so callers can check IsSuccess, IsExpiredRefreshToken and IsDisconnectedInternet.
 * TaxInfo turns the singleton's loading indicator off and TrustedSIC turns its internet-check
 * message on, and both settings remain after the call.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.TaxInfo;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.Enums;
using ValleVia.Helpers;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TaxInfo 
        {
            /// <summary>
            /// Looks up data for one tax code, which travels only in the x-tax-code header. Every
            /// outcome, including a thrown exception, reaches the caller as a GPATaxInfoDataResp.
            /// </summary>
            public async Task<GPATaxInfoDataResp> GetTaxInfoAsync(string taxCode)
            {
                try
                {
                    // Because this check sits inside the try, a null taxCode is not thrown to the
                    // caller; the catch logs it and the method answers with IsSuccess false.
                    ArgumentNullException.ThrowIfNull(taxCode);

                    // Turns the shared connection's loading indicator off for this lookup; nothing
                    // here restores it, so the setting stays on the singleton after this method
                    // returns.
                    GPAConnectionNormal.Instance.ShowLoading = false;

                    // The endpoint comes from configuration by the key "GetTaxInfo", not from a
                    // literal address.
                    var endpoint = Helpers.GPAAPIConfigurationsHelper.TaxInfo("GetTaxInfo");
                    // The same two-letter code is sent as x-language-name so the server can answer
                    // in the program's language.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = Services.GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = Services.GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Removes the token type prefix so only the raw token is sent; for example,
                    // AccessToken "Bearer abc123" with TokenType "Bearer" becomes "abc123", and
                    // that value goes into the Authorization header as is.
                    accessToken = accessToken.Replace($"{accessTokenType} ", string.Empty);

                    // A token that is empty after stripping means there is no usable session, so
                    // the method fails here without a network call.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET TAX INFO CAUSE BEARER TOKEN IS NULL");
                        var invalidSessionResp = new GPATaxInfoDataResp
                        {
                            IsSuccess = false
                        };
                        return invalidSessionResp;
                    }

                    // Authorization carries the bare token with no scheme word in front of it.
                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", accessToken },
                        { "x-language-name" , langAPI },
                        { "x-tax-code" , taxCode }
                    };
                    // No method or content type is given, so the connection's defaults decide how
                    // this request is sent.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPATaxInfoDataResp>(endpoint, headers: headers);
                    if (result.IsSuccess)
                    {
                        // A successful result with a payload returns the payload itself with
                        // IsSuccess forced to true; the transport flags are not copied onto it on
                        // this path.
                        if (result.Data is not null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        // Success with no payload still yields an object, so callers never receive
                        // null and can read the refresh-token and internet flags.
                        var successResp = new GPATaxInfoDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                        return successResp;
                    }
                    else
                    {
                        // On failure, a payload that exists is returned with the connection's
                        // expired-token and internet flags copied onto it, while its own IsSuccess
                        // is left as it was deserialized.
                        if (result.Data is not null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }

                        // Failure without a payload gives a bare failed response that carries only
                        // the two transport flags.
                        var falseResp = new GPATaxInfoDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                        return falseResp;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, from the null check, the token handling or the connection, is
                    // logged and reported as a plain failure with both transport flags left at
                    // their defaults.
                    Logger.Error(ex);
                    var exceptionResp = new GPATaxInfoDataResp
                    {
                        IsSuccess = false
                    };
                    return exceptionResp;
                }
            }
        }

        

        public partial class TrustedSIC
        {
            /// <summary>
            /// Lazy creates one shared instance on the first read of Instance; the public
            /// constructor still allows more instances, and each one runs the constructor's side
            /// effect.
            /// </summary>
            private static readonly Lazy<TrustedSIC> _instance = new(() => new TrustedSIC());
            public static TrustedSIC Instance => _instance.Value;

            public TrustedSIC()
            {
                // Switches on the internet-check message of the shared connection singleton, so
                // creating TrustedSIC changes that setting for every caller of the connection, not
                // only for these methods.
                GPAConnectionNormal.Instance.ShowMsgCheckInternet = true;
            }

            /// <summary>
            /// Logs in against AuthLoginV2 with fixed basic credentials instead of the session
            /// token, and reports only whether that worked; no data from the reply reaches the
            /// caller.
            /// </summary>
            public async Task<GPATrustedSICBaseObj> SimulatorAuthLoginAysnc()
            {
                try
                {
                    var enpoint = Helpers.GPAAPIConfigurationsHelper.TrustedSIC("AuthLoginV2");
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Only the Authorization header goes with this POST; no language header and no
                    // body are sent.
                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", "Basic <BASIC_AUTH_CREDENTIALS>" }
                    };

                    // Only the IsSuccess flag of this reply is inspected below.
                    var resultAuthLoginSimulator = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(enpoint, headers: headers, contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST);
                    // A null result is treated like a failed one, and neither returned object
                    // carries the transport flags, so a caller cannot tell a lost connection from
                    // a refused login.
                    if (resultAuthLoginSimulator is null || !resultAuthLoginSimulator.IsSuccess)
                    {
                        return new GPATrustedSICBaseObj { IsSuccess = false };
                    }

                    return new GPATrustedSICBaseObj { IsSuccess = true };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPATrustedSICBaseObj { IsSuccess = false };
                }
            }

            /// <summary>
            /// Asks GetCredentialsV2 for the signed-in user's credentials, with certificate and
            /// credential details; isShowLoading is passed through so the caller decides whether
            /// the loading indicator appears.
            /// </summary>
            public async Task<GPATrustedSICGetCredentialsDataResp> GetCredentialsAysnc(bool isShowLoading = false)
            {
                try
                {
                    var enpoint = Helpers.GPAAPIConfigurationsHelper.TrustedSIC("GetCredentialsV2");
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = Services.GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = Services.GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace($"{accessTokenType} ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        var invalidSessionResp = new GPATrustedSICGetCredentialsDataResp
                        {
                            IsSuccess = false
                        };
                        return invalidSessionResp;
                    }

                    // Unlike the tax lookup, no extra identifying header is sent; the user is
                    // named in the body instead.
                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", accessToken },
                        { "x-language-name" , langAPI }
                    };

                    // The user is identified by the citizen id from the shared Keycloak user info
                    // on the login view model; if that info or its identity is missing, UserID is
                    // sent as null and the call still goes out.
                    var dataReq = new Request.Normal.TrustedSIC.GPATrustedSICGetCredentialsDataReq
                    {
                        UserID = ViewModels.Controls.Auth.Login.GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid,
                        CertInfo = true,
                        CredentialInfo = true
                    };

                    // The body is sent as JSON in a POST, and the reply is deserialized straight
                    // into the credentials response type.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedSICGetCredentialsDataResp>(enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST, body: dataReq,
                        headers: headers, isShowLoading: isShowLoading);
                    // The mapping below matches the tax lookup: the payload is returned when
                    // present, otherwise a response is built from the transport flags.
                    if (result.IsSuccess)
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        var successResp = new GPATrustedSICGetCredentialsDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                        return successResp;
                    }
                    else
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }

                        // Data is null on this path, so Code, Description and Message always fall
                        // back to empty strings, which gives callers non-null text to display.
                        var falseResp = new GPATrustedSICGetCredentialsDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                            Code = result.Data?.Code ?? string.Empty,
                            Description = result.Data?.Description ?? string.Empty,
                            Message = result.Data?.Message ?? string.Empty
                        };
                        return falseResp;
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged and returned as a failed credentials response with no
                    // error text.
                    Logger.Error(ex);
                    var exceptionResp = new GPATrustedSICGetCredentialsDataResp
                    {
                        IsSuccess = false
                    };
                    return exceptionResp;
                }
            }

            /// <summary>
            /// Creates the TrustedSIC management page of the signed-in user, in the program's
            /// language.
            /// </summary>
            public async Task<GPATrustedSICCreateViewManagementDataResp> CreateManagementUrlAysnc(bool isShowLoading = false)
            {
                try
                {
                    var enpoint = Helpers.GPAAPIConfigurationsHelper.TrustedSIC("CreateViewManagementV2");
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = Services.GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = Services.GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace($"{accessTokenType} ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        var invalidSessionResp = new GPATrustedSICCreateViewManagementDataResp
                        {
                            IsSuccess = false
                        };
                        return invalidSessionResp;
                    }

                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", accessToken },
                        { "x-language-name" , langAPI }
                    };

                    // The view language in the body is the same code sent in the header, so the
                    // management page matches the program's language.
                    var dataReq = new Request.Normal.TrustedSIC.GPATrustedSICCreateViewManagementDataReq
                    {
                        View = new GPATrustedSICCreateViewManagementDataObj { Lang = langAPI }
                    };

                    // The result then goes through the same success, failure and exception mapping
                    // as the credential call.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedSICCreateViewManagementDataResp>(enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST, body: dataReq,
                        headers: headers, isShowLoading: isShowLoading);
                    if (result.IsSuccess)
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        var successResp = new GPATrustedSICCreateViewManagementDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                        return successResp;
                    }
                    else
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }

                        // As in the other TrustedSIC calls, the error text fields fall back to
                        // empty strings because no payload exists here.
                        var falseResp = new GPATrustedSICCreateViewManagementDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                            Code = result.Data?.Code ?? string.Empty,
                            Description = result.Data?.Description ?? string.Empty,
                            Message = result.Data?.Message ?? string.Empty
                        };
                        return falseResp;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    var exceptionResp = new GPATrustedSICCreateViewManagementDataResp
                    {
                        IsSuccess = false
                    };
                    return exceptionResp;
                }
            }
            /// <summary>
            /// Requests an authorize link from AuthorizeV2 for the caller's request object; before
            /// sending, the method overwrites that object's View, so any View the caller set is
            /// replaced.
            /// </summary>
            public async Task<GPATrustedSICAuthorizeDataResp> CreateAuthorizeUrlAysnc(Request.Normal.TrustedSIC.GPATrustedSICAuthorizeDataReq dataReq, bool isShowLoading = false)
            {
                try
                {
                    var enpoint = Helpers.GPAAPIConfigurationsHelper.TrustedSIC("AuthorizeV2");
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = Services.GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = Services.GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace($"{accessTokenType} ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        var invalidSessionResp = new GPATrustedSICAuthorizeDataResp
                        {
                            IsSuccess = false
                        };
                        return invalidSessionResp;
                    }

                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", accessToken },
                        { "x-language-name" , langAPI }
                    };

                    // A null request is still posted, with no View added, and the server's reply
                    // decides the outcome.
                    if (dataReq != null)
                    {
                        // Fixes the view to the program language, a font size of 14 and an
                        // ExpiresIn of 300 for every authorize request.
                        dataReq.View = new GPATrustedSICViewDataObj
                        {
                            Lang = langAPI,
                            FontSize = 14,
                            ExpiresIn = 300
                        };

                        // Only the effective theme picks the template.
                        var actualTheme = Services.GPAThemeManagerService.EffectiveThemeKind;
                        // Only the LIGHT theme maps to a template id; DARK and any other theme
                        // kind send an empty TemplateUiId.
                        var templateUIID = actualTheme switch
                        {
                            GPAGUIEnum.ThemeKind.LIGHT => Constants.GPAAPIConstants.TrustedSICEndpoints.LIGHT_THEME_ID,
                            GPAGUIEnum.ThemeKind.DARK => string.Empty,
                            _ => string.Empty
                        };
                        dataReq.View.TemplateUiId = templateUIID;
                    }

                    // The full request, including the view just filled in, is written to the debug
                    // log before sending.
                    Logger.Debug($"TRUSTED SIC AUTHORIZE URL WEBVIEW REQ\n{JsonConvert.SerializeObject(dataReq, Formatting.Indented)}");
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedSICAuthorizeDataResp>(enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST, body: dataReq,
                        headers: headers, isShowLoading: isShowLoading);
                    // The raw transport result is logged before the mapping below changes any of
                    // its flags, so the log shows what the connection returned.
                    Logger.Debug($"TRUSTED SIC AUTHORIZE URL WEBVIEW RESP\n{JsonConvert.SerializeObject(result, Formatting.Indented)}");
                    if (result.IsSuccess)
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        var successResp = new GPATrustedSICAuthorizeDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                        return successResp;
                    }
                    else
                    {
                        // A failed reply keeps its own payload and gains the transport flags, as
                        // in the other calls.
                        if (result.Data is not null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }

                        var falseResp = new GPATrustedSICAuthorizeDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                            Code = result.Data?.Code ?? string.Empty,
                            Description = result.Data?.Description ?? string.Empty,
                            Message = result.Data?.Message ?? string.Empty
                        };
                        return falseResp;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    var exceptionResp = new GPATrustedSICAuthorizeDataResp
                    {
                        IsSuccess = false
                    };
                    return exceptionResp;
                }
            }
            /// <summary>
            /// Sends the caller's hash-signing request to SignHashV2 unchanged; unlike the
            /// authorize call, it adds no view or theme data.
            /// </summary>
            public async Task<GPATrustedSICSignHashDataResp> SignHashAysnc(Request.Normal.TrustedSIC.GPATrustedSICSignHashDataReq dataReq, bool isShowLoading = false)
            {
                try
                {
                    var enpoint = Helpers.GPAAPIConfigurationsHelper.TrustedSIC("SignHashV2");
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = Services.GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = Services.GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace($"{accessTokenType} ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        var invalidSessionResp = new GPATrustedSICSignHashDataResp
                        {
                            IsSuccess = false
                        };
                        return invalidSessionResp;
                    }

                    var headers = new Dictionary<string, string>()
                    {
                        { "Authorization", accessToken },
                        { "x-language-name" , langAPI }
                    };

                    // Only the request is written to the debug log here; the reply is not logged.
                    Logger.Debug($"TRUSTED SIC SIGN HASH REQ\n{JsonConvert.SerializeObject(dataReq, Formatting.Indented)}");
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedSICSignHashDataResp>(enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST, body: dataReq,
                        headers: headers, isShowLoading: isShowLoading);
                    // A successful reply returns its payload with IsSuccess forced to true, or a
                    // new success object when no payload came back.
                    if (result.IsSuccess)
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        var successResp = new GPATrustedSICSignHashDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                        return successResp;
                    }
                    else
                    {
                        if (result.Data is not null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }

                        // Without a payload, the failure carries the transport flags and empty
                        // error text.
                        var falseResp = new GPATrustedSICSignHashDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                            Code = result.Data?.Code ?? string.Empty,
                            Description = result.Data?.Description ?? string.Empty,
                            Message = result.Data?.Message ?? string.Empty
                        };
                        return falseResp;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the token handling, the logging or the call are caught and
                    // returned as a failed SignHash response.
                    Logger.Error(ex);
                    var exceptionResp = new GPATrustedSICSignHashDataResp
                    {
                        IsSuccess = false
                    };
                    return exceptionResp;
                }
            }
        }
    }
}
