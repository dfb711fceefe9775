/*
 * Wraps the enterprise workflow calls of a remote API: fetching pending invitations, accepting or
 * rejecting an invitation, paging enterprise roles, creating a company and paging consume history.
 * Each method follows the same path. It builds an endpoint through
 * GPAAPIConfigurationsHelper.Workflow, takes the access token from the shared GPASessionService
 * session, and sends it with a language header through the shared GPAConnectionNormal instance. It
 * then turns the call result into a response object whose IsSuccess flag the caller checks. On a
 * failed call, the expired-refresh-token and disconnected-internet flags are copied over so
 * callers can tell session loss from network loss. Every exception is logged through Logger and
 * becomes a plain IsSuccess = false object, so none of these methods throws to its caller.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static ValleVia.Constants.GPAAPIConstants;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        /// <summary>
        /// Endpoint Workflow
        /// </summary>
        public partial class Workflow
        {
            #region METHODS
            /// <summary>
            /// GetEnterpriseInvitationPendingList
            /// </summary>
            public async Task<GPAWorkflowGetEnterpriseInvitationDataResp?> GetEnterpriseInvitationPendingList(string invitaionId = "")
            {
                try
                {
                    // The x-language-name header gets "vi" when GPAHelper.IsVNLang reports
                    // Vietnamese and "en" otherwise, so the server can return messages in the
                    // app's current language.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    string endpoint = string.Empty;

                    // A non-empty id picks the single-invitation endpoint and passes the id as the
                    // "invitationId" parameter; a null or empty id falls through to the endpoint
                    // for the whole pending list.
                    if (!string.IsNullOrEmpty(invitaionId))
                    {
                        endpoint = GPAAPIConfigurationsHelper.Workflow("GetInvitaionPendingWithId", parameters:
                            new(string, string)[]
                        {
                            ("invitationId", invitaionId)
                        });
                    }
                    else
                    {
                        endpoint = GPAAPIConfigurationsHelper.Workflow("GetInvitaionPending");
                    }

                    // Token and token type both come from the currently loaded session through
                    // null-conditional access, so this call reads whatever session is active at
                    // the moment it runs.
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    // Removes the "type + space" scheme prefix so the Authorization header carries
                    // the bare token; for example, "Bearer abc123" with type "Bearer" becomes
                    // "abc123", while a token without that prefix is left unchanged.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI }
                    };

                    // Plain GET with no body; the connection deserializes the response into the
                    // invitation response type.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowGetEnterpriseInvitationDataResp>(endpoint,
                                                                                                                                 contentType: GPAAPIEnum.ContentType.JSON,
                                                                                                                                 method: GPAAPIEnum.HttpMethod.GET,
                                                                                                                                 headers: headers);

                    // The server payload is returned as is, with only IsSuccess set locally,
                    // because that flag is not part of what the server sends.
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // A failed call returns a fresh object carrying only the two connection flags,
                    // so any error details in result.Data are dropped here, unlike in
                    // ActionInvitation.
                    return new GPAWorkflowGetEnterpriseInvitationDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    // On the exception path neither connection flag is set, so callers see a
                    // generic failure rather than an expired session or lost connection.
                    Logger.Error(ex);
                    return new GPAWorkflowGetEnterpriseInvitationDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// ActionInvitation
            /// </summary>
            public async Task<GPAWorkflowBaseObj?> ActionInvitation(GPAWorkflowEnterpriseInvitationDataReq enterpriseInvitationDataReq, bool isShowLoading = false)
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    string endpoint = string.Empty;

                    // The action type chooses between the accept and reject endpoints; any other
                    // value matches no case and leaves endpoint at its initial value.
                    switch (enterpriseInvitationDataReq.InvitationActionType)
                    {
                        case WorkflowEndpoints.RequestActionInvitationType.ACCEPT:
                            endpoint = GPAAPIConfigurationsHelper.Workflow("AcceptInvitation");
                            break;
                        case WorkflowEndpoints.RequestActionInvitationType.REJECT:
                            endpoint = GPAAPIConfigurationsHelper.Workflow("RejectInvitation");
                            break;
                    }

                    // Token handling matches GetEnterpriseInvitationPendingList: read from the
                    // session, then strip the scheme prefix.
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI }
                    };

                    // POST sends the whole request object as the JSON body, and the caller's
                    // isShowLoading is passed through so the caller decides whether a loading
                    // indicator appears.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>(endpoint,
                                                                                                     contentType: GPAAPIEnum.ContentType.JSON,
                                                                                                     method: GPAAPIEnum.HttpMethod.POST,
                                                                                                     body: enterpriseInvitationDataReq,
                                                                                                     headers: headers,
                                                                                                     isShowLoading: isShowLoading);

                    if (result.IsSuccess)
                    {
                        // A success response can arrive without a usable payload; in that case a
                        // minimal success object is built so callers never get null on success.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        return new GPAWorkflowBaseObj()
                        {
                            IsSuccess = true
                        };
                    }


                    // On failure, ErrorCode, ErrorDescription and Message are copied from any
                    // payload the server sent, each falling back to string.Empty when there is
                    // none, so callers can show server errors without null checks.
                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet,
                        ErrorCode = result.Data?.ErrorCode ?? string.Empty,
                        ErrorDescription = result.Data?.ErrorDescription ?? string.Empty,
                        Message = result.Data?.Message ?? string.Empty
                    };
                }
                catch (Exception ex)
                {
                    // Exceptions, including ones from serialization or token handling, end here
                    // and return a bare failure.
                    Logger.Error(ex);
                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Lấy data danh sách vai trò trong doanh nghiệp
            /// </summary>
            /// <param name="showLoading"></param>
            /// <param name="pageNo"></param>
            /// <param name="recordPerPage"></param>
            /// <returns></returns>
            public async Task<GPAWorkflowEnterpriseRolesDataResp> GetEnterpriseRolesAsync(bool showLoading, string pageNo, string recordPerPage)
            {
                try
                {
                    // Same language selection as the other methods; the result goes in the
                    // x-language-name header.
                    var langName = GPAHelper.IsVNLang() ? "vi" : "en";

                    //URI
                    var uri = GPAAPIConfigurationsHelper.Workflow("EnterpriseRoles", GPAAPIEnum.UrlParamMode.Mode_0, ("pageNo", pageNo), ("recordPerPage", recordPerPage));
                    //

                    //Header
                    var token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    // The token type is read separately so its prefix can be removed from the
                    // token on the next line.
                    var tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Interpolation gives the same "type + space" prefix as the concatenation used
                    // in the other methods; "Bearer xyz" becomes "xyz".
                    token = token.Replace($"{tokenType} ", string.Empty);
                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", token },
                        { "x-language-name", langName }
                    };
                    //

                    //Body
                    string? body = null;
                    //

                    //API
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowEnterpriseRolesDataResp>(uri, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, body, headers);
                    // The page itself comes in the body, but the total count for paging comes only
                    // in the x-total-records response header.
                    if (result.IsSuccess)
                    {
                        // For example, a header value of "57" sets TotalRecords to 57; a value
                        // long.Parse cannot read throws and is caught below, turning the whole
                        // call into a failure.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                        {
                            if (result.Data != null)
                            {
                                result.Data.TotalRecords = long.Parse(totalRecords);
                            }
                        }
                        else
                        {
                            // A missing header is logged but does not fail the call, and
                            // TotalRecords keeps whatever value deserialization gave it.
                            GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        }

                        // The payload is returned with IsSuccess set locally, matching the other
                        // GET methods.
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }
                    else
                    {
                        // Failure keeps only the connection flags, so callers can redirect to
                        // login or show an offline state.
                        return new GPAWorkflowEnterpriseRolesDataResp
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                    //
                }
                catch (Exception ex)
                {
                    // Logged through the outer class's Logger, the same logger the unqualified
                    // Logger calls in the other methods use.
                    GPAAPIManagement.Logger.Error(ex);
                    return new GPAWorkflowEnterpriseRolesDataResp
                    {
                        IsSuccess = false,
                    };
                }
            }

            /// <summary>
            /// CreateCompany
            /// </summary>
            public async Task<GPAWorkflowBaseObj?> CreateCompany(GPAWorkflowCreateCompanyDataReq createCompanyDataReq)
            {
                try
                {
                    // Turns on the loading indicator on the shared connection instance instead of
                    // passing a per-call isShowLoading argument; this method never resets it.
                    GPAConnectionNormal.Instance.ShowLoading = true;

                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // The empty parameter array means the CreateCompany endpoint is resolved with
                    // no extra parameters.
                    var endpoint = GPAAPIConfigurationsHelper.Workflow("CreateCompany", parameters:
                            new(string, string)[]
                        {

                        });

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    // Strips the token type prefix, as in the other methods.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI }
                    };

                    // Logs the full request as indented JSON at Debug level before sending, so a
                    // failed creation can be matched to its input in the logs.
                    Logger.Debug(JsonConvert.SerializeObject(createCompanyDataReq, Formatting.Indented));

                    // POST with the create-company request as the JSON body and the same two
                    // headers as every other call here.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>(endpoint,
                                                                                                     contentType: GPAAPIEnum.ContentType.JSON,
                                                                                                     method: GPAAPIEnum.HttpMethod.POST,
                                                                                                     body: createCompanyDataReq,
                                                                                                     headers: headers);

                    if (result.IsSuccess)
                    {
                        // The id of the newly created profile is returned in the x-profile-id
                        // response header, not in the body.
                        if (result.ResponseHeaders.TryGetValue("x-profile-id", out string profileId))
                        {
                            if (result.Data != null)
                            {
                                // For example, "4821" gives ProfileId 4821, and a null header
                                // value falls back to "0", which gives 0; a non-numeric value
                                // throws and ends in the catch block.
                                result.Data.ProfileId = long.Parse(profileId ?? "0");
                            }
                            // The success log pairs the request's tax code and enterprise name
                            // with the new profile id for later tracing.
                            Logger.Debug($"CREATED COMPANY {createCompanyDataReq.TaxCode}-{createCompanyDataReq.EnterpriseName} -> PROFILE ID {profileId}");
                        }
                        else
                        {
                            // A missing profile id header is only logged; the creation is still
                            // reported as successful below.
                            Logger.Error($"NOT FOUND HEADER RESP KEY x-profile-id");
                        }

                        // When the body is empty, success is still reported through a minimal
                        // object, and any ProfileId is lost because it could only be stored on
                        // result.Data.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }

                        return new GPAWorkflowBaseObj()
                        {
                            IsSuccess = true
                        };
                    }


                    // Failure mirrors ActionInvitation, carrying connection flags and server error
                    // fields with string.Empty defaults.
                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet,
                        ErrorCode = result.Data?.ErrorCode ?? string.Empty,
                        ErrorDescription = result.Data?.ErrorDescription ?? string.Empty,
                        Message = result.Data?.Message ?? string.Empty
                    };
                }
                catch (Exception ex)
                {
                    // Any exception, including one from parsing the profile id, gives a bare
                    // failure with no error details.
                    Logger.Error(ex);
                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Filter history consume
            /// </summary>
            public async Task<GPAWorkflowConsumeHistoryDataResp?> GetHistoryConsumeList(string pageNo, string recordPerPage, GPAWorkflowConsumeHistoryDataObj? filterData = null)
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    string endpoint = string.Empty;

                    // The endpoint key comes from WorkflowEndpoints and the parameter names from
                    // GPAAPIConstants.Params; page number and page size come from the caller,
                    // while both date parameters are always passed as empty strings.
                    endpoint = GPAAPIConfigurationsHelper.Workflow(WorkflowEndpoints.GET_CONSUME_HISTORY, parameters:
                        new(string, string)[]
                    {
                        (GPAAPIConstants.Params.PageNo, pageNo),
                        (GPAAPIConstants.Params.PerPage, recordPerPage),
                        (GPAAPIConstants.Params.StartDate, ""),
                        (GPAAPIConstants.Params.EndDate, ""),
                    });

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    // Strips the token type prefix, as in the other methods.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI }
                    };

                    // The optional filter object goes as the body of this GET call, and when the
                    // caller passes no filter it goes as null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowConsumeHistoryDataResp>(endpoint,
                                                                                                                                 contentType: GPAAPIEnum.ContentType.JSON,
                                                                                                                                 method: GPAAPIEnum.HttpMethod.GET,
                                                                                                                                 headers: headers,
                                                                                                                                 body: filterData);

                    // The payload is returned with IsSuccess set locally.
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // Failure returns only the connection flags and drops any server error
                    // details.
                    return new GPAWorkflowConsumeHistoryDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, and the caller gets a failure with both connection
                    // flags left at their defaults.
                    Logger.Error(ex);
                    return new GPAWorkflowConsumeHistoryDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }
            #endregion
        }
    }
}
