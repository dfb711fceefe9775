/*
 * Wraps the TrustedBillings HTTP endpoints for items, banks, bank accounts, customer groups,
 * customers, bill folders and bills as async methods that return typed response objects. Each of
 * the ten methods follows the same path. It resolves the endpoint through
 * GPAAPIConfigurationsHelper.TrustedBillings and reads the access token and token type from the
 * session loaded in GPASessionService. It strips the type prefix from the token, refuses to call
 * when the token is empty, and sends the token and a "vi"/"en" language code as headers, plus any
 * request-specific headers, through GPAConnectionNormal.Instance.CallApiAsync. The connection
 * result is folded into the response object's IsSuccess, IsExpiredRefreshToken and
 * IsDisconnectedInternet flags. Exceptions raised inside each try block are logged and turned into
 * a response with IsSuccess false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            /// <summary>
            /// Fetches the item list with a GET and reports the outcome through the flags on the
            /// returned object, not through exceptions. Its diagnostics go to Console.WriteLine,
            /// while the other calls here log through Logger.Error.
            /// </summary>
            public async Task<GPATrustedBillingsGetItemDataResp> GetItemsAsync(string itemGroupId = "")
            {
                try
                {
                    // The endpoint key comes from the TrustedBillingsEndpoints constants, and
                    // SLASH is passed as the URL parameter mode. The resulting string is what
                    // CallApiAsync receives as its endpoint.
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.GET_TIEMS,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    // Both token fields are read with null-conditional access, so a missing
                    // session or token yields null here rather than failing on this line.
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // The language header follows the app's UI language: "vi" when
                    // GPAHelper.IsVNLang() is true, otherwise "en".
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Removes the token type plus a space, so the Authorization header carries
                    // only the raw token. For example, "Bearer abc123" with type "Bearer" becomes
                    // "abc123". String.Replace removes every occurrence, not only a leading one.
                    // When accessTokenType is null, the pattern is a single space, so every space
                    // is removed. If the session has no token, accessToken is null, Replace
                    // throws, and the catch block produces the IsSuccess false response.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    Console.WriteLine($"[DEBUG] AccessTokenType: {accessTokenType}");
                    Console.WriteLine($"[DEBUG] Language API: {langAPI}");

                    // An empty token after stripping stops the call before any network traffic.
                    // Only IsSuccess false is set on the returned object.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Console.WriteLine("[DEBUG] CAN'T GET ITEMS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsGetItemDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // The Authorization value is the stripped token alone, with no type prefix in
                    // front of it. This dictionary is handed to CallApiAsync as the request
                    // headers.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                        
                    };

                    // A GET with JSON content type and no body. The result carries the
                    // deserialized Data together with IsSuccess, IsExpiredRefreshToken and
                    // IsDisconnectedInternet from the connection layer.
                    GPAConnectionNormalResult<GPATrustedBillingsGetItemDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsGetItemDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Console trace of the call outcome before it is mapped.
                    Console.WriteLine($"[DEBUG] API Response IsSuccess: {result.IsSuccess}");
                    if (result.Data != null)
                    {
                        // The whole response is serialized with Newtonsoft.Json only for this
                        // console trace. It has no effect on what is returned.
                        Console.WriteLine($"[DEBUG] API Data: {Newtonsoft.Json.JsonConvert.SerializeObject(result.Data)}");
                    }
                    else
                    {
                        Console.WriteLine("[DEBUG] API Data is null.");
                    }

                    // Four outcomes are mapped: success with a body, success without one, failure
                    // with a body, and failure without one. Every branch returns a non-null
                    // object.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            // On success the server body is returned as is, with IsSuccess forced
                            // to true. Its expiry and connection flags are not overwritten from
                            // result on this path.
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            // Success with no body still reports IsSuccess true. The connection
                            // flags are copied so the caller sees the same state it would on
                            // failure.
                            return new GPATrustedBillingsGetItemDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        if (result.Data != null)
                        {
                            // On failure the server body is kept, so any error details it
                            // deserialized stay available, and the connection flags are copied
                            // onto it. IsSuccess is not assigned here, so it keeps the value the
                            // body deserialized to.
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            // No body on failure: a fresh object carries IsSuccess false and the
                            // connection flags from result.
                            return new GPATrustedBillingsGetItemDataResp()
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
                    // Any exception thrown in the try block ends here and falls through to the
                    // generic failure below.
                    Console.WriteLine($"[DEBUG] Exception: {ex.Message}");
                }

                // Generic failure sets only IsSuccess false, with no expiry or connection flags.
                // Callers therefore cannot tell an exception from an empty token by the flags
                // alone.
                return new GPATrustedBillingsGetItemDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Same flow and four-way result mapping as GetItemsAsync. It targets the "GetBanks"
            /// endpoint key and deserializes into the bank-accounts response type.
            /// </summary>
            public async Task<GPATrustedBillingGetBankAccountsDataResp> GetBanksAysnc()
            {
                try
                {
                    // The endpoint key is the string literal "GetBanks" rather than a
                    // TrustedBillingsEndpoints constant.
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetBanks",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    // Token and type are read from the shared session singleton on every call, so
                    // a session refreshed between calls is picked up without further steps.
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same prefix stripping as in GetItemsAsync; a null token reaches the catch
                    // block from here.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // Empty token: the error is logged and the method returns IsSuccess false
                    // without a network call.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET BANKS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingGetBankAccountsDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // Deserialized into GPATrustedBillingGetBankAccountsDataResp, the same type
                    // GetBankAccountsAysnc returns, so callers can handle both results alike.
                    GPAConnectionNormalResult<GPATrustedBillingGetBankAccountsDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingGetBankAccountsDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Success forces IsSuccess true on the body, or builds one carrying the
                    // connection flags when the body is missing.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingGetBankAccountsDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // Failure keeps the server body when present and copies the refresh-token
                        // and internet flags onto it.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingGetBankAccountsDataResp()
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
                    // The logged exception falls through to the IsSuccess false return below.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingGetBankAccountsDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Fetches bank accounts through the GET_BANK_ACCOUNTS constant endpoint. Apart from
            /// the endpoint and log text, it matches GetBanksAysnc, including the returned type and
            /// mapping.
            /// </summary>
            public async Task<GPATrustedBillingGetBankAccountsDataResp> GetBankAccountsAysnc()
            {
                try
                {
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.GET_BANK_ACCOUNTS,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Strips the token type prefix exactly as the other calls do; see
                    // GetItemsAsync for the edge cases.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // Guard against an empty token; the request is skipped and IsSuccess false is
                    // returned.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET BANK ACCOUNTS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingGetBankAccountsDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // A GET with no body and only the Authorization and language headers.
                    GPAConnectionNormalResult<GPATrustedBillingGetBankAccountsDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingGetBankAccountsDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Same four-way mapping: success returns the body with IsSuccess true, and
                    // failure returns the body or a new object with the connection flags.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingGetBankAccountsDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingGetBankAccountsDataResp()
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
                    // Exceptions are logged and converted into the IsSuccess false response below.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingGetBankAccountsDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Fetches customer groups with a GET into the bill-folder response type. The total row
            /// count is taken from a response header rather than the body.
            /// </summary>
            public async Task<GPATrustedBillingsBillFolderDataResp> GetCustomersGroupsAysnc(string pageNo, string recordPerPage)
            {
                try
                {
                    // The endpoint key is the literal "GetCustomerGroups".
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetCustomerGroups",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Prefix stripping identical to the other calls.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        // The log text names customer groups; the returned object still carries
                        // only IsSuccess false.
                        Logger.Error("CAN'T GET CUSTOMER GROUPS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsBillFolderDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // Only the Authorization and language headers are sent on this request.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // Deserialized into GPATrustedBillingsBillFolderDataResp, the same type
                    // GetBillsFoldersAysnc uses.
                    GPAConnectionNormalResult<GPATrustedBillingsBillFolderDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsBillFolderDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    if (result.IsSuccess)
                    {
                        // The total count arrives in the x-total-records response header. For
                        // example, a header value "125" sets TotalRecords to 125. A value
                        // long.Parse cannot read throws, and the catch turns the whole call into a
                        // failure.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                        {
                            if (result.Data != null)
                            {
                                result.Data.TotalRecords = long.Parse(totalRecords);
                            }
                        }
                        else
                        {
                            // A missing header is only logged; the body is still returned with
                            // TotalRecords as deserialized.
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        }

                        // This line runs without a null check, so the success path relies on Data
                        // being present. If it is null, the catch block produces the IsSuccess
                        // false result.
                        result.Data.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // On failure any server body is discarded and a new object carries the
                        // connection flags. The non-paged calls here keep the failed body instead.
                        return new GPATrustedBillingsBillFolderDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Header parsing or missing-data exceptions land here as well as network-layer
                    // ones.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingsBillFolderDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Fetches customers with a GET, with an optional email filter and paging passed as
            /// request headers. Results use the four-way mapping from GetItemsAsync, and no total
            /// count is read.
            /// </summary>
            public async Task<GPATrustedBillingCustomersDataResp> GetCustomersAysnc(string pageNo, string recordPerPage, string email = "")
            {
                try
                {
                    // The endpoint key is the literal "GetCustomers".
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetCustomers",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same prefix stripping; see GetItemsAsync.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET CUSTOMERS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingCustomersDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // The base headers are built first; the optional filter and paging headers are
                    // added below with Dictionary.Add under distinct keys.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // The x-customer-email header is sent only when an email is given; the default
                    // "" sends no email filter.
                    if (!string.IsNullOrEmpty(email))
                    {
                        headers.Add("x-customer-email", email);
                    }

                    // Paging headers go out only as a pair. If either pageNo or recordPerPage is
                    // null or empty, neither is sent. For example, ("2", "") sends no paging at
                    // all.
                    if (!string.IsNullOrEmpty(pageNo) && !string.IsNullOrEmpty(recordPerPage))
                    {
                        headers.Add("x-page-no", pageNo);
                        headers.Add("x-records-per-page", recordPerPage);
                    }

                    // A GET whose filters are all in headers; there is no query string or body
                    // here.
                    GPAConnectionNormalResult<GPATrustedBillingCustomersDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingCustomersDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Success returns the body with IsSuccess true, or a new successful object
                    // with the connection flags when there is no body.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingCustomersDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // Failure keeps the body when present, copying the refresh-token and
                        // internet flags onto it.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingCustomersDataResp()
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
                    // Logged exception; execution continues to the IsSuccess false return.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingCustomersDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Creates a customer by POSTing reqData as the request body. The returned base
            /// object's flags follow the same four-way mapping as GetItemsAsync.
            /// </summary>
            public async Task<GPATrustedBillingsBaseObj> CreateCustomerAysnc(GPATrustedBillingCustomerDataObj reqData)
            {
                try
                {
                    // The endpoint comes from the CREATE_CUSTOMER constant.
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.CREATE_CUSTOMER,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Prefix stripping as in the other calls.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE CUSTOMER CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsBaseObj()
                        {
                            IsSuccess = false,
                        };
                    }

                    // Authorization and language headers; the group header may be added below.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // The customer group id travels in the x-customer-group-id header, alongside
                    // reqData being passed as the body. A null reqData skips the header because of
                    // the null-conditional access.
                    if (!string.IsNullOrEmpty(reqData?.CustomerGroupId))
                    {
                        headers.Add("x-customer-group-id", reqData.CustomerGroupId);
                    }

                    // The only calls here that send a body are this POST and the PATCH in
                    // UpdateCustomerAysnc. The JSON content type is passed with it.
                    GPAConnectionNormalResult<GPATrustedBillingsBaseObj> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsBaseObj>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.POST,
                        body: reqData,
                        headers: headers
                    );

                    // Success forces IsSuccess true on the returned body, or builds one if the
                    // server sent none.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingsBaseObj()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // Failure keeps any server body, so error details reach the caller
                        // together with the connection flags.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingsBaseObj()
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
                    // Exceptions from the request end here and become the IsSuccess false object
                    // below.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingsBaseObj()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Updates a customer by sending reqData with PATCH, identifying the customer and its
            /// group through headers. Otherwise it matches CreateCustomerAysnc, including the
            /// result mapping.
            /// </summary>
            public async Task<GPATrustedBillingsBaseObj> UpdateCustomerAysnc(GPATrustedBillingCustomerDataObj reqData)
            {
                try
                {
                    // The endpoint key is the literal "UpdateCustomer".
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("UpdateCustomer",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same token prefix stripping.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T UPDATE CUSTOMER CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsBaseObj()
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // x-customer-id is added only when reqData has a non-empty CustomerId;
                    // otherwise the request carries no customer id header at all.
                    if (!string.IsNullOrEmpty(reqData?.CustomerId))
                    {
                        headers.Add("x-customer-id", reqData.CustomerId);
                    }

                    // The group id header follows the same rule. The two keys are distinct, so
                    // Dictionary.Add meets no duplicate here.
                    if (!string.IsNullOrEmpty(reqData?.CustomerGroupId))
                    {
                        headers.Add("x-customer-group-id", reqData.CustomerGroupId);
                    }

                    // PATCH with reqData as the body and the id headers built above.
                    GPAConnectionNormalResult<GPATrustedBillingsBaseObj> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsBaseObj>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.PATCH,
                        body: reqData,
                        headers: headers
                    );

                    // Same four-way mapping as CreateCustomerAysnc.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingsBaseObj()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingsBaseObj()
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
                    // Logged exception, followed by the IsSuccess false return.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingsBaseObj()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Same shape as GetCustomersGroupsAysnc, against the "GetBillFolders" key. It returns
            /// bill folders with TotalRecords read from the x-total-records header.
            /// </summary>
            public async Task<GPATrustedBillingsBillFolderDataResp> GetBillsFoldersAysnc(string pageNo, string recordPerPage)
            {
                try
                {
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetBillFolders",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Prefix stripping as elsewhere.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET BILL FOLDERS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsBillFolderDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // Only the Authorization and language headers are sent.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    GPAConnectionNormalResult<GPATrustedBillingsBillFolderDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsBillFolderDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    if (result.IsSuccess)
                    {
                        // TotalRecords is parsed from the response header into a long; for
                        // example, "7" becomes 7. It is set only when the body is present.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                        {
                            if (result.Data != null)
                            {
                                result.Data.TotalRecords = long.Parse(totalRecords);
                            }
                        }
                        else
                        {
                            // A missing count header is logged without failing the call.
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        }

                        // Success assumes a body is present; when it is null, the catch block
                        // decides the outcome.
                        result.Data.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // Failure returns a new object with the connection flags; any server body
                        // is dropped.
                        return new GPATrustedBillingsBillFolderDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet,
                        };
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                return new GPATrustedBillingsBillFolderDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Fetches a page of bills for one customer with a GET. Optional document-id, folder
            /// and status filters are sent as headers, and the total count is read from
            /// x-total-records.
            /// </summary>
            public async Task<GPATrustedBillingGetBillDataResp> GetBillsAysnc(string pageNo,
                string recordPerPage, string customerId, GPATrustedBillingBilllDataObj? filterData = null)
            {
                try
                {
                    // The endpoint comes from the GET_BILLS constant.
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.GET_BILLS,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same prefix stripping as the other calls.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET BILLS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingGetBillDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // Paging and customer id headers are always added here, unlike in
                    // GetCustomersAysnc. Dictionary accepts null values, so a null argument is
                    // handed to CallApiAsync as a null header value.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                        { "x-page-no", pageNo },
                        { "x-records-per-page", recordPerPage },
                        { "x-customer-id", customerId },
                    };

                    // Each filter header is added only when filterData is given and that field is
                    // set; with filterData null, none of them are sent.
                    if (!string.IsNullOrEmpty(filterData?.DocumentIdSearch))
                    {
                        headers.Add("x-document-id-search", filterData.DocumentIdSearch);
                    }

                    // The folder filter uses the same x-bill-folder-id key as GetBillDetailAysnc,
                    // and it is added at most once here.
                    if (!string.IsNullOrEmpty(filterData?.BillFolderId))
                    {
                        headers.Add("x-bill-folder-id", filterData.BillFolderId);
                    }

                    // The status filter is sent as its ToString() text whenever it is not null.
                    if (filterData?.Status != null)
                    {
                        headers.Add("x-bill-status", filterData.Status.ToString());
                    }

                    GPAConnectionNormalResult<GPATrustedBillingGetBillDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingGetBillDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Count header handling matches GetCustomersGroupsAysnc: parse when present
                    // and the body exists, log when absent.
                    if (result.IsSuccess)
                    {
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                        {
                            if (result.Data != null)
                            {
                                result.Data.TotalRecords = long.Parse(totalRecords);
                            }
                        }
                        else
                        {
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        }

                        // Marks the page as successful; relies on Data being non-null, with the
                        // catch block covering the other case.
                        result.Data.IsSuccess = true;

                        return result.Data;
                    }
                    else
                    {
                        // On failure a new object carries the connection flags, and any body is
                        // not returned.
                        return new GPATrustedBillingGetBillDataResp()
                        {
                            IsSuccess = false,
                            IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                            IsDisconnectedInternet = result.IsDisconnectedInternet
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from parsing or the request end here and lead to the IsSuccess
                    // false return.
                    Logger.Error(ex);
                }

                return new GPATrustedBillingGetBillDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Fetches a single bill's detail with a GET. The bill is identified by reqData.Id in
            /// the x-bill-id header and optionally scoped by its folder. The result uses the
            /// four-way mapping.
            /// </summary>
            public async Task<GPATrustedBillingBillDataResp> GetBillDetailAysnc(GPATrustedBillingBilllDataObj? reqData)
            {
                try
                {
                    // The endpoint key is the literal "GetBillDetail".
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetBillDetail",
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same prefix stripping.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET BILL DETAIL CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingBillDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    // x-bill-id is always sent: a null reqData or Id becomes an empty string, so
                    // the request still goes out.
                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                        { "x-bill-id", reqData?.Id ?? string.Empty },
                    };

                    // The folder header is added only when reqData has a non-empty BillFolderId.
                    if (!string.IsNullOrEmpty(reqData?.BillFolderId))
                    {
                        headers.Add("x-bill-folder-id", reqData.BillFolderId);
                    }

                    // A GET with all identifiers in headers and no body.
                    GPAConnectionNormalResult<GPATrustedBillingBillDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // Success returns the body with IsSuccess true, or a new successful object
                    // with the connection flags when the body is missing.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingBillDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // Failure keeps any body and copies the refresh-token and internet flags
                        // onto it.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingBillDataResp()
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
                    // Logged exception; the generic failure below is returned.
                    Logger.Error(ex);
                }

                // Final fallback sets only IsSuccess false, the same as the empty-token result.
                return new GPATrustedBillingBillDataResp()
                {
                    IsSuccess = false,
                };
            }
        }
    }
}
