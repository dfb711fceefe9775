/*
 * Wraps the workflow service's HTTP endpoints behind one lazily created Workflow singleton. Each
 * call returns a response object whose IsSuccess, IsExpiredRefreshToken and IsDisconnectedInternet
 * flags callers read, rather than having to catch exceptions. Every method follows the same path:
 * resolve an endpoint through GPAAPIConfigurationsHelper.Workflow, strip the token type prefix
 * from the session's access token, and send it with a language header through the shared
 * GPAConnectionNormal instance. The outcome is then mapped onto that flag-carrying object. State
 * used across calls lives outside this class: the loaded session, the static login user info, and
 * flags on the connection instance. Exceptions are logged and reported as IsSuccess false.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Auth.Login;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static ValleVia.API.Connection.Normal.GPAConnectionNormal;
using static ValleVia.API.GPAAPIManagement;
using static ValleVia.Constants.GPAAPIConstants;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        // Logger instance
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAPIManagement)));

        /// <summary>
        /// Holds no state; the workflow calls live in the nested Workflow singleton and need no
        /// outer instance.
        /// </summary>
        public GPAAPIManagement()
        {

        }

        public partial class Workflow
        {
            // Singleton instance
            private static readonly Lazy<Workflow> _instance = new Lazy<Workflow>(() => new Workflow());

            // Properties
            private string _enpointCredentialList;
            /// <summary>
            /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several
            /// threads read this first at the same time, so the constructor and its endpoint lookup
            /// run a single time.
            /// </summary>
            public static Workflow Instance => _instance.Value;

            /// <summary>
            /// Private, so Instance is the only way to get a Workflow. The credential list URL is
            /// resolved here and cached in _enpointCredentialList, while every other method
            /// resolves its endpoint on each call.
            /// </summary>
            private Workflow()
            {
                _enpointCredentialList = GPAAPIConfigurationsHelper.Workflow("CredentialsList", GPAAPIEnum.UrlParamMode.SLASH);

                var gpaAPIConnectionNormal = GPAConnectionNormal.Instance;

                // If the connection singleton is null, construction ends here and
                // ShowMsgCheckInternet is left untouched; the cached endpoint has already been set
                // by then.
                if (gpaAPIConnectionNormal == null)
                    return;

                // Sets a flag on the shared connection instance, so it applies to every user of
                // that instance, not only to workflow requests.
                gpaAPIConnectionNormal.ShowMsgCheckInternet = true;
            }

            /// <summary>
            /// Fetches service info. No content type or method is passed, so CallApiAsync's own
            /// defaults apply; the headers and result mapping match the other methods.
            /// </summary>
            public async Task<GPAWorkflowInfoServiceDataResp> GetInfoServiceAsync(bool isShowLoading = false)
            {
                try
                {
                    // The x-language-name header is "vi" when the app language check returns true
                    // and "en" for every other language.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var endpoint = GPAAPIConfigurationsHelper.Workflow(WorkflowEndpoints.GET_INFO_SERVICE, GPAAPIEnum.UrlParamMode.SLASH);

                    // Both values come from the same loaded session. If no session or token is
                    // loaded, accessToken is null and the Replace below throws, which the catch
                    // turns into a plain IsSuccess false result without the token or connectivity
                    // flags.
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Strips the type prefix so the Authorization header carries the bare token.
                    // Example: AccessToken "Bearer abc" with TokenType "Bearer" becomes "abc". If
                    // TokenType is null, null + " " is just " ", so every space in the token is
                    // removed instead.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowInfoServiceDataResp>(endpoint, headers: headers, isShowLoading: isShowLoading);
                    // On success the body is returned with IsSuccess set here rather than read
                    // from the server's JSON. A success with null Data would throw on this
                    // assignment and end in the catch.
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // A failure without an exception gets a fresh object carrying only the
                    // transport-level flags. Callers can tell an expired refresh token or a lost
                    // connection apart from other errors, but any error body from the server is
                    // dropped.
                    return new GPAWorkflowInfoServiceDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    // Exceptions from header building, the call or result mapping all end here;
                    // the returned object leaves both the token and connectivity flags at their
                    // defaults.
                    Logger.Error(ex);
                    return new GPAWorkflowInfoServiceDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Same flow as GetInfoServiceAsync, but JSON and GET are passed explicitly instead of
            /// relying on CallApiAsync's defaults.
            /// </summary>
            public async Task<GPAWorkflowTermsDataResp> GetTermsOfServiceAsync(bool isShowLoading = false)
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var endpoint = GPAAPIConfigurationsHelper.Workflow("Terms", GPAAPIEnum.UrlParamMode.SLASH);

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowTermsDataResp>(endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, headers: headers, isShowLoading: isShowLoading);
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // Same failure mapping as GetInfoServiceAsync: transport flags only, server
                    // body discarded.
                    return new GPAWorkflowTermsDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowTermsDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Returns true only when the server answers successfully with a non-empty Status that,
            /// upper-cased, equals the description of the ACTIVE status constant. Failed calls,
            /// null bodies, other statuses and exceptions all yield false, so a false result covers
            /// both an email not found and a request that did not complete.
            /// </summary>
            public async Task<bool> CheckUserEmail(string userEmail)
            {
                try
                {
                    // Check userEmail not empty.
                    if (string.IsNullOrEmpty(userEmail))
                    {
                        // Null or empty input returns false before any token handling or network
                        // call.
                        Logger.Warn($"USER EMAIL IS EMPT NOT CHECK");
                        return false;
                    }

                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CheckUserEmail", GPAAPIEnum.UrlParamMode.SLASH);

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    // The email goes in a JSON POST body rather than in the URL.
                    var checkUserEmailDataReq = new GPAWorkflowCheckUserEmailDataReq()
                    {
                        UserEmail = userEmail
                    };

                    // The response is read only as the base workflow object, since just its Status
                    // is examined. No isShowLoading value is passed here, unlike the GET methods.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>(endpoint, contentType: GPAAPIEnum.ContentType.JSON, method: GPAAPIEnum.HttpMethod.POST,
                        body: checkUserEmailDataReq, headers: headers);

                    if (result.IsSuccess)
                    {
                        // Check email status
                        if (result.Data != null)
                        {
                            if (!string.IsNullOrEmpty(result.Data.Status))
                            {
                                // Upper-casing the server's Status lets a lower- or mixed-case
                                // value match, as long as the constant's description is itself
                                // upper case; the description is compared as given.
                                if (result.Data.Status.ToUpper().Equals(GPAAPIConstants.WorkflowEndpoints.CheckUserEmailStatus.ACTIVE.GetDescription()))
                                {
                                    Logger.Debug($"FOUND {userEmail} IN SYSTEM WORKFLOW");
                                    return true;
                                }
                            }
                        }
                    }

                    Logger.Debug($"NOT FOUND {userEmail} IN SYSTEM WORKFLOW");
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return false;
                }
            }

            /// <summary>
            /// Posts the citizen identity from the shared login info to the cached credential list
            /// endpoint, forwarding isShowLoading to CallApiAsync.
            /// </summary>
            public async Task<GPAWorkflowCredentialsCertDataResp> GetCredentialListAsync(bool isRefresh = false, bool isShowLoading = false)
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // ConnectorName and DocumentType come from enum descriptions. Value is the
                    // citizen id from the static SharedKeycloakUserInfo; if that info or its
                    // Identity is null, Value is sent as null and the call still goes out.
                    var dataReq = new GPAWorkflowCredentialsDataReq()
                    {
                        ConnectorName = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID),
                        DocumentType = GPAEnumExtension.GetDescription(GPAAPIEnum.DocumentType.CITIZEN_ID_CARD),
                        Value = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid
                    };

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    // Uses the URL cached by the constructor instead of resolving it here.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowCredentialsCertDataResp>(
                        _enpointCredentialList, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: dataReq, headers: headers, isShowLoading: isShowLoading);

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // Error code "4539" is treated as success and the server's own body is
                    // returned with IsSuccess set. A failure with no body falls through to the
                    // failure result below, which carries the token and connectivity flags.
                    if (!result.IsSuccess && result.Data != null && WorkflowEndpoints.ERROR_CODE_LIST_CERT_EMPTY.Equals(result.Data.ErrorCode))
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // Failures carrying any other error code also land here, and their server body
                    // is discarded in favour of the transport flags.
                    return new GPAWorkflowCredentialsCertDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowCredentialsCertDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Reads certificate profiles with a GET. The connector is identified through an
            /// x-connector-name header, since this request has no body. No loading display is
            /// requested.
            /// </summary>
            public async Task<GPAWorkflowCertificateProfileDataResp> GetCertificateProfileListAsync()
            {
                try
                {
                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CertificateProfiles", GPAAPIEnum.UrlParamMode.SLASH);
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-connector-name", GPAEnumExtension.GetDescription( GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID) },
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowCertificateProfileDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, headers: headers);

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    return new GPAWorkflowCertificateProfileDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowCertificateProfileDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Starts certificate registration with a JSON POST. It turns off ShowLoading on the
            /// shared connection instance before the call, rather than passing isShowLoading, so
            /// the change is seen by any other request using that instance.
            /// </summary>
            public async Task<GPAWorkflowRegisterCertDataResp> RegisterCertificateAsync()
            {
                try
                {
                    GPAConnectionNormal.Instance.ShowLoading = false;

                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CertificateRegister", GPAAPIEnum.UrlParamMode.SLASH);
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // The document type here is CITIZEN_CARD, while the credential list request
                    // uses CITIZEN_ID_CARD. The level of assurance is fixed to
                    // ADVANCED_ELECTRONIC, and Value is the same citizen id, null when no login
                    // info is loaded.
                    var dataReq = new GPAWorkflowRegisterCertDataReq()
                    {
                        ConnectorName = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID),
                        DocumentType = GPAEnumExtension.GetDescription(GPAAPIEnum.DocumentType.CITIZEN_CARD),
                        LevelOfAssurance = GPAEnumExtension.GetDescription(GPAAPIEnum.LevelOfAssurance.ADVANCED_ELECTRONIC),
                        Value = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid
                    };

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowRegisterCertDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: dataReq, headers: headers);

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // A failed call that still carried a body returns the server's own object, so
                    // its error details reach the caller. Only the two transport flags are copied
                    // onto it, and IsSuccess keeps whatever the body deserialized to.
                    if (result.Data != null)
                    {
                        result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                        result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                        return result.Data;
                    }

                    return new GPAWorkflowRegisterCertDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowRegisterCertDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Completes a registration identified by the request's SessionId, which is substituted
            /// into the endpoint as the "session" URL parameter. The whole request object is also
            /// sent as the JSON body. A null request throws at the SessionId read and ends as a
            /// plain failure.
            /// </summary>
            public async Task<GPAWorkflowRegisterCertDataResp> FinishRegisterCertificateAsync(GPAWorkflowFinishRegisterCertDataReq finishRegisterCertDataReq)
            {
                try
                {
                    GPAConnectionNormal.Instance.ShowLoading = false;

                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CertificateFinish", GPAAPIEnum.UrlParamMode.SLASH,
                        ("session", finishRegisterCertDataReq.SessionId));
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    // This is the only call here with an explicit retry count of 1 and a timeout
                    // of 330 seconds (5.5 minutes), used instead of CallApiAsync's own values for
                    // this step.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowRegisterCertDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: finishRegisterCertDataReq, headers: headers, retryCount: 1, timeout: TimeSpan.FromSeconds(330));

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // Same mapping as RegisterCertificateAsync: a failure body is returned with
                    // the transport flags copied onto it.
                    if (result.Data != null)
                    {
                        result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                        result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                        return result.Data;
                    }

                    return new GPAWorkflowRegisterCertDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowRegisterCertDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Cancels a registration by session id. The id is posted in a JSON body under the
            /// session_id key, unlike the finish step, which puts it in the URL; a null or empty
            /// sesionId is sent as it is.
            /// </summary>
            public async Task<GPAWorkflowBaseObj> CancelRegisterCertificateAsync(string sesionId)
            {
                try
                {
                    GPAConnectionNormal.Instance.ShowLoading = false;

                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CertificateCancelRegister", GPAAPIEnum.UrlParamMode.SLASH);
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // A JObject is built instead of a request class, so the JSON key name is set
                    // literally here.
                    var dataReq = new JObject
                    {
                        ["session_id"] = sesionId
                    };
                    // Logs the exact serialized body at debug level before it is sent.
                    Logger.Debug($">>>> {JsonConvert.SerializeObject(dataReq)}");

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: dataReq, headers: headers);

                    // Success returns a fresh object with only IsSuccess true; any body the server
                    // returned is discarded, so callers get nothing beyond the flag.
                    if (result.IsSuccess)
                    {
                        return new GPAWorkflowBaseObj { IsSuccess = true };
                    }

                    if (result.Data != null)
                    {
                        result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                        result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                        return result.Data;
                    }

                    return new GPAWorkflowBaseObj
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowBaseObj { IsSuccess = false };
                }
            }

            /// <summary>
            /// Reads account statistics with a GET. The parameter is named showLoading here but is
            /// forwarded as isShowLoading, like the other getters.
            /// </summary>
            public async Task<GPAWorkflowAccountStatisticsDataResp> GetAccountStatisticsAsync(bool showLoading = false)
            {
                try
                {
                    var endpoint = GPAAPIConfigurationsHelper.Workflow("AccountStatistics", GPAAPIEnum.UrlParamMode.SLASH);
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowAccountStatisticsDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, headers: headers, isShowLoading: showLoading);

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    return new GPAWorkflowAccountStatisticsDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowAccountStatisticsDataResp { IsSuccess = false };
                }
            }
        }
    }
}
