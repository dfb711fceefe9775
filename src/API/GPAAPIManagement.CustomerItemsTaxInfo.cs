/*
 * Calls two trusted-billings GET endpoints and sets up a lazily created TaxInfo singleton.
 * GetCustomerAysnc builds headers from the loaded session token and the optional tax and citizen
 * IDs. It copies the customer and group IDs from the response headers onto the body. When no group
 * ID came back, it takes the selected bill folder from GetCustomersGroupsAysnc and writes it back
 * through UpdateCustomerAysnc. GetItemsAysnc turns on the loading indicator, sends similar headers
 * and maps the connection result onto its own response type. Both methods need a session token to
 * be loaded first, and they turn every exception into a response with IsSuccess false instead of
 * rethrowing.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Response.Normal.TaxInfo;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAAPIEnum;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            #region Trusted Biilings Customer
            /// <summary>
            /// Call API GetCustomer
            /// </summary>
            /// <param name="taxId"></param>
            /// <param name="citizenId"></param>
            /// <returns>Customer Object</returns>
            public async Task<Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp> GetCustomerAysnc(
                string taxId,
                string citizenId
            )
            {
                // Any exception is logged and becomes a failed response with no connection flags,
                // including one from the group lookup or the update call below.
                try
                {
                    string url = GPAAPIConfigurationsHelper
                        .TrustedBillings("GetCustomer", UrlParamMode.SLASH);
                    // The language header is "vi" when GPAHelper.IsVNLang() is true and "en"
                    // otherwise.
                    string xLanguageName = GPAHelper
                        .IsVNLang() ? "vi" : "en";
                    // The null-conditional chain gives null when no session or token is loaded,
                    // and the empty check below catches that case.
                    string bearerToken = GPASessionService
                        .Instance
                        .SessionLoaded?
                        .Token?
                        .AccessToken;
                    string tokenType = GPASessionService
                        .Instance
                        .SessionLoaded
                        ?.Token
                        ?.TokenType;

                    // Removes the "<type> " prefix, so AccessToken "Bearer abc" with TokenType
                    // "Bearer" becomes "abc" and the Authorization header carries the bare token.
                    // If tokenType is null the pattern is just " ", so every space is removed
                    // instead.
                    bearerToken = bearerToken?.Replace($"{tokenType} ", string.Empty);

                    // Returns before any network call, and the connection flags are left unset.
                    if (string.IsNullOrEmpty(bearerToken))
                    {
                        Logger.Error($"CAN'T GET CUSTOMER CAUSE BEARER TOKEN IS NULL");
                        return new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> header = new()
                    {
                        { "Authorization", bearerToken },
                        { "x-language-name", xLanguageName }
                    };

                    // The tax and citizen IDs are each sent only when non-empty, so both, one or
                    // neither header may be present.
                    if (!string.IsNullOrEmpty(taxId))
                        header.Add("x-tax-id", taxId);
                    if (!string.IsNullOrEmpty(citizenId))
                        header.Add("x-citizen-id", citizenId);

                    // The copy keeps the real token in header for the request, and only the logged
                    // copy shows "***". The indexer overwrites the existing key.
                    Dictionary<string, string> loggedHeader = new(header)
                    {
                        ["Authorization"] = "***"
                    };

                    Logger.Debug(
                        $"GET CUSTOMER HEADER\n{JsonConvert.SerializeObject(loggedHeader, Formatting.Indented)}"
                    );

                    var resp = await GPAConnectionNormal
                        .Instance
                        .CallApiAsync<Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp>(
                            url,
                            ContentType.JSON,
                            HttpMethod.GET,
                            headers: header
                        );

                    if (resp.IsSuccess)
                    {
                        // The customer ID comes from a response header, not from the body. It is
                        // written onto the body only when both resp.Data and resp.Data.Data are
                        // non-null.
                        if (
                            resp.ResponseHeaders.TryGetValue("x-customer-id", out string customerId)
                        )
                        {
                            // A missing body is replaced by a fresh response object. The ID is
                            // still copied only if that object's Data turns out non-null.
                            if (resp.Data == null)
                            {
                                resp.Data = new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp();
                            }

                            if (resp.Data.Data != null)
                            {
                                resp.Data.Data.CustomerId = customerId;
                            }
                        }

                        // The group ID follows the same rule as the customer ID. If this header is
                        // absent, customerGroupId stays null and the fallback below runs.
                        if (
                            resp.ResponseHeaders.TryGetValue(
                                "x-customer-group-id",
                                out string customerGroupId
                            )
                        )
                        {
                            if (resp.Data == null)
                            {
                                resp.Data = new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp();
                            }

                            if (resp.Data.Data != null)
                            {
                                resp.Data.Data.CustomerGroupId = customerGroupId;
                            }
                        }

                        // An empty or missing group ID triggers the lookup. Any group found there
                        // is sent to the server but is not copied into the body returned to the
                        // caller.
                        if (string.IsNullOrEmpty(customerGroupId))
                        {
                            Response.Normal.TrustedBillings.GPATrustedBillingsBillFolderDataResp billFolders =
                                await GetCustomersGroupsAysnc(string.Empty, string.Empty);

                            if (
                                billFolders != null
                                && billFolders.Data != null
                            )
                            {
                                if (billFolders.Data.Count > 0)
                                {
                                    // Only the first folder with IsSelected set is used. If no
                                    // folder is selected, customerGroupId stays empty and the
                                    // "CAN'T FOUND" warning is logged.
                                    Object.Normal.TrustedBillings.GPATrustedBillingsBillFolderDataObj billFolder =
                                        billFolders.Data.FirstOrDefault(x => x.IsSelected);
                                    if (billFolder != null)
                                    {
                                        customerGroupId = billFolder.Id;
                                    }
                                }
                                else
                                {
                                    Logger.Warn(
                                        $"CUSTOMER GROUPS DATA IS EMPTY -> SKIP SEND CUSTOMER GROUP ID FOR CREATE BILL"
                                    );
                                }
                            }
                            else
                            {
                                Logger.Warn(
                                    $"CAN'T GET CUSTOMER GROUPS -> SKIP SEND CUSTOMER GROUP ID FOR CREATE BILL"
                                );
                            }

                            if (!string.IsNullOrEmpty(customerGroupId))
                            {
                                // customerId is the value read from the response header above, and
                                // it is null if that header was missing. The result of the update
                                // is not checked.
                                await UpdateCustomerAysnc(
                                    new Object.Normal.TrustedBillings.GPATrustedBillingCustomerDataObj()
                                    {
                                        CustomerId = customerId,
                                        CustomerGroupId = customerGroupId
                                    }
                                );
                            }
                            else
                            {
                                Logger.Warn($"CAN'T FOUND CUSTOMER GROUP ID");
                            }
                        }

                        // On success the parsed body is reused and IsSuccess is forced to true.
                        // The refresh-token and internet flags are not copied in this branch.
                        if (resp.Data != null)
                        {
                            resp.Data.IsSuccess = true;
                            return resp.Data;
                        }
                        else
                        {
                            // A success with no body still reports success and carries the
                            // connection flags.
                            return new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = resp.IsExpiredRefreshToken,
                                IsDisconnectedInternet = resp.IsDisconnectedInternet
                            };
                        }
                    }
                    else
                    {
                        if (resp.Data != null)
                        {
                            // A customer not found by tax ID counts as success with an empty
                            // customer. A null Code would throw here and end in the catch block.
                            if (resp.Data.Code.Equals(Constants.GPAAPIConstants.TrustedBillingsEndpoints.ERROR_CODE_NOT_FOUND_CUSTOMER_BY_TAX_ID))
                            {
                                // Customer not found -> Bypass
                                return new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp
                                {
                                    IsSuccess = true,
                                    IsExpiredRefreshToken = resp.IsExpiredRefreshToken,
                                    IsDisconnectedInternet = resp.IsDisconnectedInternet
                                };
                            }

                            // Any other error body is returned with its parsed IsSuccess and with
                            // the connection flags added.
                            resp.Data.IsExpiredRefreshToken = resp.IsExpiredRefreshToken;
                            resp.Data.IsDisconnectedInternet = resp.IsDisconnectedInternet;
                            return resp.Data;
                        }
                        else
                        {
                            return new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = resp.IsExpiredRefreshToken,
                                IsDisconnectedInternet = resp.IsDisconnectedInternet
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new Response.Normal.TrustedBillings.GPATrustedBillingCustomerDataResp
                    {
                        IsSuccess = false
                    };
                }
            }
            #endregion

            #region Get Trusted Billings Items
            /// <summary>
            /// Call API Get Trusted Billings Items
            /// </summary>
            /// <param name="itemGroupId"></param>
            /// <returns>Get Item Object</returns>
            public async Task<Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp>
                GetItemsAysnc(string itemGroupId)
            {
                // Any exception is logged, the loading indicator is closed, and the method returns
                // a failed response.
                try
                {
                    // The indicator is switched on before the token check. In this method only the
                    // catch block closes it, so the early return for a missing token leaves
                    // ShowLoading set to true.
                    if (GPAConnectionNormal.Instance != null)
                    {
                        GPAConnectionNormal.Instance.ShowLoading = true;
                    }

                    string url = GPAAPIConfigurationsHelper
                        .TrustedBillings("GetItems", UrlParamMode.SLASH);
                    string xLanguageName = GPAHelper
                        .IsVNLang() ? "vi" : "en";
                    // The token is read and stripped the same way as in GetCustomerAysnc: "Bearer
                    // abc" with type "Bearer" becomes "abc".
                    string bearerToken = GPASessionService
                        .Instance
                        .SessionLoaded
                        ?.Token
                        ?.AccessToken;
                    string tokenType = GPASessionService
                        .Instance
                        .SessionLoaded
                        ?.Token
                        ?.TokenType;

                    bearerToken = bearerToken?.Replace($"{tokenType} ", string.Empty);

                    if (string.IsNullOrEmpty(bearerToken))
                    {
                        Logger.Error($"CAN'T GET ITEMS CAUSE BEARER TOKEN IS NULL");
                        return new Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> header = new()
                    {
                        { "Authorization", bearerToken },
                        { "x-language-name", xLanguageName }
                    };

                    // The item group filter is sent only when itemGroupId is non-empty; otherwise
                    // the request goes out without it.
                    if (!string.IsNullOrEmpty(itemGroupId))
                        header.Add("x-item-group-id", itemGroupId);

                    var resp = await GPAConnectionNormal
                        .Instance
                        .CallApiAsync<Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp>(
                            url,
                            ContentType.JSON,
                            HttpMethod.GET,
                            headers: header
                        );

                    // The success mapping is the same as in GetCustomerAysnc: a present body gets
                    // IsSuccess true without the flags, and a missing body becomes a success
                    // object that carries them.
                    if (resp.IsSuccess)
                    {
                        if (resp.Data != null)
                        {
                            resp.Data.IsSuccess = true;
                            return resp.Data;
                        }
                        else
                        {
                            return new Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = resp.IsExpiredRefreshToken,
                                IsDisconnectedInternet = resp.IsDisconnectedInternet
                            };
                        }
                    }
                    else
                    {
                        // On failure a parsed body is returned with the refresh-token and internet
                        // flags copied onto it. Without a body, a new failed object carries the
                        // flags.
                        if (resp.Data != null)
                        {
                            resp.Data.IsExpiredRefreshToken = resp.IsExpiredRefreshToken;
                            resp.Data.IsDisconnectedInternet = resp.IsDisconnectedInternet;
                            return resp.Data;
                        }
                        else
                        {
                            return new Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = resp.IsExpiredRefreshToken,
                                IsDisconnectedInternet = resp.IsDisconnectedInternet
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    await GPAHelper.CloseLoadingAsync();
                    return new Response.Normal.TrustedBillings.GPATrustedBillingsGetItemDataResp
                    {
                        IsSuccess = false
                    };
                }
            }
            #endregion
        }

        public partial class TaxInfo
        {
            /// <summary>
            /// Lazy&lt;T&gt; built from a factory uses thread-safe execution and publication by
            /// default, so the constructor runs once, on the first read of Instance.
            /// </summary>
            private static readonly Lazy<TaxInfo> _instance = new Lazy<TaxInfo>(
                () => new TaxInfo()
            );

            public static TaxInfo Instance => _instance.Value;

            /// <summary>
            /// The constructor is public, so instances can also be made outside Instance. Each
            /// construction sets ShowMsgCheckInternet on the shared connection.
            /// </summary>
            public TaxInfo()
            {
                // If the connection instance is null at that moment, the flag is not set, and this
                // object never sets it later.
                if (GPAConnectionNormal.Instance != null)
                {
                    GPAConnectionNormal.Instance.ShowMsgCheckInternet = true;
                }
            }
        }
    }
}
