/*
 * Wraps the workflow REST endpoints as async methods on the nested Workflow part of
 * GPAAPIManagement, and each method follows the same path. It resolves an endpoint name through
 * GPAAPIConfigurationsHelper.Workflow and picks "vi" or "en" from GPAHelper.IsVNLang. It reads the
 * access token from the shared GPASessionService session. It then sends the request through the
 * GPAConnectionNormal singleton with Authorization and x-language-name headers. The connection
 * result is folded into a response object whose IsSuccess, IsExpiredRefreshToken and
 * IsDisconnectedInternet flags report the outcome. Each method catches any exception in its body,
 * logs it and returns a failure object, so callers read flags rather than catch exceptions.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using Newtonsoft.Json;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class Workflow
        {
            /// <summary>
            /// Hàm lấy các thông tin thiết lập cho người dùng
            /// </summary>
            public async Task<GPAWorkflowSettingProfileDataResp> GetSettingProfileAsync(bool showLoading = false)
            {
                // The try covers endpoint lookup, token handling and response mapping, so an
                // exception at any of these steps lands in the catch below instead of reaching the
                // caller.
                try
                {
                    // SLASH is the URL parameter mode given to the endpoint builder, and no path
                    // values are passed for this endpoint.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("SettingProfile", GPAAPIEnum.UrlParamMode.SLASH);

                    // The language code is sent only in the x-language-name header. Whenever
                    // IsVNLang returns false the header is "en".
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Both token parts are read with null-conditional access, so a missing session
                    // or token yields null here rather than throwing at this point.
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Strips the token type and its following space so only the raw token goes
                    // into the Authorization header. For example, type "Bearer" and token "Bearer
                    // abc123" give "abc123". Replace removes every occurrence, not only a leading
                    // one. If the type is null the search string is a single space, so every space
                    // is removed. If the token itself is null, this call throws and the catch
                    // returns a bare failure object.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // GET with no body. The slot that the list methods below fill with query
                    // parameters is null, and showLoading goes in the last argument.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowSettingProfileDataResp>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.GET,
                        null,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        showLoading);

                    // Only the connection result's IsSuccess decides the branch, and the body's
                    // own flags are overwritten or rebuilt either way.
                    if (result.IsSuccess)
                    {
                        // The success path expects a parsed body. If Data is null this assignment
                        // throws, and the catch reports failure even though the request itself
                        // succeeded. Setting IsSuccess on the body lets callers read data and
                        // outcome from one object.
                        result.Data!.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // On failure the parsed body is dropped. Only the expired-refresh-token
                        // and no-internet flags are copied, so callers can tell those two cases
                        // apart from other failures.
                        return new GPAWorkflowSettingProfileDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and then swallowed. The returned object leaves
                    // IsExpiredRefreshToken and IsDisconnectedInternet at their defaults, so a
                    // thrown error never looks like an expired token or a lost connection.
                    Logger.Error(ex);

                    return new GPAWorkflowSettingProfileDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Get list workspace và các vai trò của user đó
            /// </summary>
            public async Task<GPAWorkflowAccountEnterprisesDataResp> GetAccountProfilesAsync(bool showLoading = false)
            {
                try
                {
                    // Token stripping, headers and result mapping match GetSettingProfileAsync.
                    // Only the endpoint name and the response type differ.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("AccountProfiles", GPAAPIEnum.UrlParamMode.SLASH);

                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Same prefix stripping as GetSettingProfileAsync. A missing session makes
                    // this throw into the catch.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // showLoading is forwarded in the last argument slot, exactly as in
                    // GetSettingProfileAsync.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowAccountEnterprisesDataResp>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.GET,
                        null,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        showLoading);

                    if (result.IsSuccess)
                    {
                        // As in GetSettingProfileAsync, a successful response with a null body
                        // throws here and is reported as failure by the catch.
                        result.Data!.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // Failure keeps only the two connection flags and none of the server's
                        // error fields.
                        return new GPAWorkflowAccountEnterprisesDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a null token, ends here with a bare IsSuccess =
                    // false object.
                    Logger.Error(ex);

                    return new GPAWorkflowAccountEnterprisesDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API để chuyển đổi môi trường
            /// </summary>
            public async Task<GPAWorkflowBaseObj> SwitchAccountAsync(GPAWorkflowAccountSwitchDataReq accountSwitchDataReq)
            {
                try
                {
                    // Here the loading indicator is not passed per call. It is written onto the
                    // shared GPAConnectionNormal instance from the request object, and the loading
                    // slot in the call below is null. The value lives on the singleton that every
                    // method in this class uses.
                    GPAConnectionNormal.Instance.ShowLoading = accountSwitchDataReq.IsShowLoading;

                    // The request object also serves as the POST body below, so its IsShowLoading
                    // value goes out with the switch data.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("AccountSwitch", GPAAPIEnum.UrlParamMode.SLASH);

                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Same token preparation as the other methods. A missing session throws here,
                    // after ShowLoading has already been set on the instance.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // POST with the switch request as the body. The two slots left null by every
                    // other method carry 2 and a TimeSpan of 180 seconds here, and the last slot
                    // is null because the flag was set on the instance above.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        accountSwitchDataReq,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        2,
                        TimeSpan.FromSeconds(180),
                        null);

                    if (result.IsSuccess)
                    {
                        // A successful switch may come back with or without a body, and both
                        // branches report IsSuccess = true.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            // With no body, a new success object is built, and it still carries
                            // the connection flags. This is the only success path in the class
                            // that copies them.
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // On failure a parsed body is returned as is, so any server fields in it
                        // reach the caller. Its IsSuccess keeps the deserialized value, and only
                        // the two connection flags are written onto it.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;

                            return result.Data;
                        }
                        else
                        {
                            // With neither success nor a body, only the connection flags describe
                            // the failure.
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown after ShowLoading was set still end here with a bare
                    // failure object.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Hàm lấy danh sách thông tin Signing App của người dùng
            /// </summary>
            public async Task<GPAWorkflowSigningAppsDataResp> GetSigningAppListAsync()
            {
                try
                {
                    // Same flow as GetSettingProfileAsync, but this method takes no loading flag.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("SigningApps", GPAAPIEnum.UrlParamMode.SLASH);

                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Same prefix stripping as above. A null token throws into the catch.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // GET with every optional slot null, including the last one that other fetch
                    // methods use for showLoading.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowSigningAppsDataResp>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.GET,
                        null,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // The body must be present on success, otherwise this throws and the catch
                        // reports failure.
                        result.Data!.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // As with the other fetch methods, failure keeps only the two connection
                        // flags.
                        return new GPAWorkflowSigningAppsDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and mapped to a bare failure object.
                    Logger.Error(ex);

                    return new GPAWorkflowSigningAppsDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API để gửi lời mời workspace
            /// </summary>
            public async Task<GPAWorkflowBaseObj> EnterpriseInvitaion(GPAWorkflowEnterpriseInvitationDataReq enterpriseInvitationDataReq)
            {
                try
                {
                    // The language is resolved before the endpoint here. Neither line depends on
                    // the other, so the order has no effect.
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("EnterpriseInvitations", GPAAPIEnum.UrlParamMode.SLASH);

                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Token preparation matches the other methods. A missing token throws and ends
                    // in the catch.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // POST with the invitation request as the JSON body. The loading slot is null,
                    // so no loading flag is sent.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        enterpriseInvitationDataReq,
                         new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // A success response may have no body, and then a plain IsSuccess = true
                        // object is returned with no connection flags set.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true
                            };
                        }

                    }
                    else
                    {
                        // Unlike the fetch methods, failure keeps ErrorCode, ErrorDescription and
                        // Message from a parsed body. Each falls back to an empty string, so these
                        // three fields are non-null on this path.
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
                }
                catch (Exception ex)
                {
                    // The catch result carries no error code or message, only IsSuccess = false.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API để gửi lời mời workspace
            /// </summary>
            public async Task<GPAWorkflowBaseObj> EnterpriseAgentInvite(GPAWorkflowEnterpriseInvitationDataReq enterpriseInvitationDataReq, bool isShowLoading = false)
            {
                try
                {
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Same request type and result mapping as EnterpriseInvitaion, but posted to
                    // the EnterpriseAgentInvite endpoint name, with the caller's loading flag
                    // forwarded.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("EnterpriseAgentInvite", GPAAPIEnum.UrlParamMode.SLASH);

                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // A null token throws here, before the request is logged.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // The whole request is written as indented JSON at debug level before sending,
                    // so the log holds the payload even when the call later fails.
                    Logger.Debug("REQ SENT INVITE\n" + JsonConvert.SerializeObject(enterpriseInvitationDataReq, Formatting.Indented));

                    // POST with isShowLoading in the last slot, where EnterpriseInvitaion passes
                    // null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        enterpriseInvitationDataReq,
                         new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        isShowLoading);

                    if (result.IsSuccess)
                    {
                        // Success with or without a body follows the same two branches as
                        // EnterpriseInvitaion.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true
                            };
                        }

                    }
                    else
                    {
                        // Same error-field copying as EnterpriseInvitaion, with empty-string
                        // fallbacks.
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
                }
                catch (Exception ex)
                {
                    // Exceptions, including serialization failures in the debug log above, end
                    // here as a bare failure object.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API để tạo lời mời tham gia workspace
            /// </summary>
            public async Task<GPAWorkflowBaseObj> CreateEnterpriseInvitaion(GPAWorkflowEnterpriseInvitationDataReq enterpriseInvitationDataReq)
            {
                try
                {
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Only the endpoint name, CreateEnterpriseInvitations, sets this apart from
                    // EnterpriseInvitaion. The body, headers and result mapping are the same.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("CreateEnterpriseInvitations", GPAAPIEnum.UrlParamMode.SLASH);

                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Same token preparation as above.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // POST with the invitation request as the body and every optional slot null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        enterpriseInvitationDataReq,
                         new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // A missing body on success still yields IsSuccess = true.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true
                            };
                        }

                    }
                    else
                    {
                        // Server error fields are copied when present, with empty strings
                        // otherwise.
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
                }
                catch (Exception ex)
                {
                    // The catch returns IsSuccess = false with no error fields.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Function để lấy thông tin quản lý lời mời enterprise
            /// </summary>
            public async Task<GPAWorkflowGetEnterpriseInvitationDataResp> GetEnterpriseInvitationList(string pageNo, string recordPerPage, GPAWorkflowGetEnterpriseInvitationDataObj? filterData = null)
            {
                try
                {
                    // This is the same EnterpriseInvitations endpoint name that
                    // EnterpriseInvitaion posts to, read here with GET.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("EnterpriseInvitations", GPAAPIEnum.UrlParamMode.SLASH);

                    // Khai báo khởi tạo http có query parameter
                    var dicQueryParams = new Dictionary<string, string>();
                    // pageNo and recordPerPage are already strings, so ToString passes them
                    // through unchanged. No range or number check is made before they are sent as
                    // pageNumber and pageSize.
                    dicQueryParams.Add("pageNumber", pageNo.ToString());
                    dicQueryParams.Add("pageSize", recordPerPage.ToString());

                    // Each filter is added only when it is non-empty, so null and "" both mean no
                    // filter. With filterData null, only the two paging values are sent. Example:
                    // SearchText "abc" with the other filters blank sends pageNumber, pageSize and
                    // filterName=abc.
                    if (filterData != null)
                    {
                        if (!string.IsNullOrEmpty(filterData.SearchText))
                            dicQueryParams.Add("filterName", filterData.SearchText);

                        // The product code filter exists only in this list method, and
                        // GetEnterpriseMemmberList never sends it.
                        if (!string.IsNullOrEmpty(filterData.FilterProductCode))
                            dicQueryParams.Add("filterProductCode", filterData.FilterProductCode);

                        if (!string.IsNullOrEmpty(filterData.FilterBudgetId))
                            dicQueryParams.Add("filterBudgetId", filterData.FilterBudgetId);

                        // Both date bounds are forwarded exactly as given, and no format or
                        // ordering check happens here.
                        if (!string.IsNullOrEmpty(filterData.FilterRegistrationFormDateFrom))
                            dicQueryParams.Add("filterRegistrationFormDateFrom", filterData.FilterRegistrationFormDateFrom);

                        if (!string.IsNullOrEmpty(filterData.FilterRegistrationFormDateTo))
                            dicQueryParams.Add("filterRegistrationFormDateTo", filterData.FilterRegistrationFormDateTo);
                    }

                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Token preparation happens after the query is built, so a missing token still
                    // throws before any request is sent.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // The query dictionary goes in the sixth argument slot, which the non-list
                    // methods leave null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowGetEnterpriseInvitationDataResp>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.GET,
                        null,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        dicQueryParams,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // The total count comes from the x-total-records response header, not the
                        // body. A header of "125" sets TotalRecords to 125. A value long.Parse
                        // cannot read throws into the catch, so the call reports failure even
                        // though the request succeeded. A missing header only logs an error and
                        // leaves TotalRecords as deserialized.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                            result.Data!.TotalRecords = long.Parse(totalRecords);
                        else
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        // If the body is null, the header parse above already throws when the
                        // header is present, and this line throws otherwise. Either way the catch
                        // reports failure.
                        result.Data!.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // Failure drops the body, so no partial list or total reaches the caller.
                        return new GPAWorkflowGetEnterpriseInvitationDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors from the header and null-body errors both end here.
                    Logger.Error(ex);

                    return new GPAWorkflowGetEnterpriseInvitationDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API để resend lời mời workspace
            /// </summary>
            public async Task<GPAWorkflowBaseObj> ResendEnterpriseInvitaion(long inviteId)
            {
                try
                {
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // The invitation id is handed to the endpoint builder as a named invitationId
                    // value next to the endpoint name. For example, inviteId 42 is passed as the
                    // string "42".
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("ResendEnterpriseInvitation", GPAAPIEnum.UrlParamMode.SLASH
                        , ("invitationId", inviteId.ToString()));

                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Same token preparation as above.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // POST with no body. The id travels only in the endpoint built above.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        null,
                         new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // A success response with no body gives a plain IsSuccess = true object.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true
                            };
                        }

                    }
                    else
                    {
                        // Failure keeps server error fields when a body was parsed, with empty
                        // strings otherwise.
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
                }
                catch (Exception ex)
                {
                    // Exceptions end as a bare failure object without error fields.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Gọi API Xoá lời mời workspace
            /// </summary>
            public async Task<GPAWorkflowBaseObj> DeleteEnterpriseInvitaion(long inviteId)
            {
                try
                {
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Same id handling as ResendEnterpriseInvitaion, but under the
                    // DeleteEnterpriseInvitation endpoint name.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("DeleteEnterpriseInvitation", GPAAPIEnum.UrlParamMode.SLASH
                        , ("invitationId", inviteId.ToString()));

                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // A missing token throws here and is reported through the catch.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // Sent as HTTP DELETE with no body and every optional slot null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowBaseObj>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.DELETE,
                        null,
                         new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        null,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // An empty body on success maps to a plain IsSuccess = true object.
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPAWorkflowBaseObj()
                            {
                                IsSuccess = true
                            };
                        }

                    }
                    else
                    {
                        // Error fields are copied from a parsed body, each defaulting to an empty
                        // string.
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
                }
                catch (Exception ex)
                {
                    // The catch returns IsSuccess = false only.
                    Logger.Error(ex);

                    return new GPAWorkflowBaseObj()
                    {
                        IsSuccess = false
                    };
                }
            }

            /// <summary>
            /// Function để lấy danh sách thành viên tham gia
            /// </summary>
            public async Task<GPAWorkflowGetEnterpriseInvitationDataResp> GetEnterpriseMemmberList(string pageNo, string recordPerPage, GPAWorkflowGetEnterpriseInvitationDataObj? filterData = null)
            {
                try
                {
                    // Member listing reuses the invitation filter and response types but reads the
                    // EnterpriseMemmbers endpoint name.
                    string endpoint = GPAAPIConfigurationsHelper.Workflow("EnterpriseMemmbers", GPAAPIEnum.UrlParamMode.SLASH);

                    // Khai báo khởi tạo http có query parameter
                    var dicQueryParams = new Dictionary<string, string>();
                    // Paging values pass through unchanged, as in GetEnterpriseInvitationList.
                    dicQueryParams.Add("pageNumber", pageNo.ToString());
                    dicQueryParams.Add("pageSize", recordPerPage.ToString());

                    // Same filter rules as GetEnterpriseInvitationList, except that
                    // FilterProductCode is never sent here, even when it is set.
                    if (filterData != null)
                    {
                        if (!string.IsNullOrEmpty(filterData.SearchText))
                            dicQueryParams.Add("filterName", filterData.SearchText);

                        if (!string.IsNullOrEmpty(filterData.FilterBudgetId))
                            dicQueryParams.Add("filterBudgetId", filterData.FilterBudgetId);

                        // Date bounds go out unchecked, as in the invitation list.
                        if (!string.IsNullOrEmpty(filterData.FilterRegistrationFormDateFrom))
                            dicQueryParams.Add("filterRegistrationFormDateFrom", filterData.FilterRegistrationFormDateFrom);

                        if (!string.IsNullOrEmpty(filterData.FilterRegistrationFormDateTo))
                            dicQueryParams.Add("filterRegistrationFormDateTo", filterData.FilterRegistrationFormDateTo);
                    }

                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string? accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string? accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Token preparation matches the other methods. A null token throws into the
                    // catch.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // GET with the query dictionary in the sixth slot and the remaining optional
                    // slots null.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowGetEnterpriseInvitationDataResp>
                        (endpoint,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.GET,
                        null,
                        new Dictionary<string, string>
                        {
                            {"Authorization",accessToken},
                            {"x-language-name",langAPI}
                        },
                        dicQueryParams,
                        null,
                        null,
                        null);

                    if (result.IsSuccess)
                    {
                        // Total-count handling matches GetEnterpriseInvitationList: a numeric
                        // header sets TotalRecords, a non-numeric one throws, and a missing one is
                        // only logged.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                            result.Data!.TotalRecords = long.Parse(totalRecords);
                        else
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        // A null body makes this throw, and the catch turns that into failure.
                        result.Data!.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // Failure keeps only the two connection flags.
                        return new GPAWorkflowGetEnterpriseInvitationDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // All exceptions end as a bare failure object.
                    Logger.Error(ex);

                    return new GPAWorkflowGetEnterpriseInvitationDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }
        }
    }
}
