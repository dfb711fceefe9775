/*
 * Sends a create-customer request to the trusted billings service and turns every outcome into one
 * GPATrustedBillingsBaseObj instead of throwing. It builds an authorization header from the loaded
 * session's access token and adds a language header. It then calls GetCustomersGroupsAysnc to find
 * a customer group whose zone name matches one of two configured values. A matching group id is
 * written into the request and sent as a header with the JSON POST. The connection layer's
 * session-expiry and connectivity flags are carried into the returned object where one is built or
 * reused on failure.
 */
#pragma warning disable SYSLIB1054
using ValleVia.API.Base;
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Common;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Base.Model;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.API.GPAAPIManagement.TrustedBillings;
using Formatting = Newtonsoft.Json.Formatting;

namespace ValleVia.API;

public partial class GPAAPIManagement
{
    public partial class TrustedBillings
    {
        public async Task<GPATrustedBillingsBaseObj> CreateCustomerAsync(
            GPATrustedBillingCustomerDataObj? reqData
        )
        {
            try
            {
                var urlPath = GPAAPIConfigurationsHelper.TrustedBillings(
                    "CreateCustomer",
                    GPAAPIEnum.UrlParamMode.SLASH
                );

                // The language header is "vi" when IsVNLang reports true; any other case sends
                // "en".
                var commonLangKey = GPAHelper.IsVNLang() ? "vi" : "en";
                // Strips the "TokenType " prefix so the header holds the bare token, e.g. "Bearer
                // abc" with TokenType "Bearer" becomes "abc". When TokenType is null the pattern
                // is a single space, so every space in the token is removed.
                var bearerToken = GPASessionService
                    .Instance.SessionLoaded?.Token?.AccessToken?.Replace(
                        string.Concat(GPASessionService.Instance.SessionLoaded?.Token?.TokenType, " "),
                        string.Empty
                    );

                // A missing session, token or access token, or an empty result, ends here before
                // any network call is made.
                if (string.IsNullOrEmpty(bearerToken))
                {
                    Logger.Error("CAN'T CREATE CUSTOMER CAUSE BEARER TOKEN IS NULL");
                    return new GPATrustedBillingsBaseObj() { IsSuccess = false };
                }

                var customHeaders = new Dictionary<string, string>
                {
                    { "Authorization", bearerToken },
                    { "x-language-name", commonLangKey },
                };

                // CALL API GET FOR -> GET CUSTOMER GROUP ID !!!
                var cgResult = await this.GetCustomersGroupsAysnc(string.Empty, string.Empty);

                // Stays empty when the groups call returns nothing, an empty list, or no zone
                // match. In those cases any CustomerGroupId already on the request is left as it
                // was.
                var cusGroupId = string.Empty;
                if (cgResult?.Data != null)
                {
                    if (cgResult.Data.Count > 0)
                    {
                        // Zone names are compared ignoring case under the current culture, and the
                        // first match in list order wins.
                        var dataObj = cgResult.Data.FirstOrDefault(x =>
                                !string.IsNullOrEmpty(x.ZoneName)
                                && (
                                    x.ZoneName.Equals(
                                        AppMetadata.CUSTOMER_GROUPS_FIND_ZONE_NAME_VALUE,
                                        StringComparison.CurrentCultureIgnoreCase
                                    )
                                    || x.ZoneName.Equals(
                                        AppMetadata.CUSTOMER_GROUPS_FIND_ZONE_NAME_LOCAL_VALUE,
                                        StringComparison.CurrentCultureIgnoreCase
                                    )
                                )
                            );
                        if (dataObj != null)
                            cusGroupId = dataObj.Id;
                    }
                    else
                    {
                        Logger.Warn("CUSTOMER GROUPS DATA IS EMPTY -> SKIP SEND CUSTOMER GROUP ID FOR CREATE BILL");
                    }
                }
                else
                {
                    Logger.Warn("CAN'T GET CUSTOMER GROUPS -> SKIP SEND CUSTOMER GROUP ID FOR CREATE BILL");
                }

                // If a customer group was found, assign it to the request
                if (!string.IsNullOrEmpty(cusGroupId) && reqData != null)
                    reqData.CustomerGroupId = cusGroupId;

                // If has CustomerGroupId ?
                if (!string.IsNullOrEmpty(reqData?.CustomerGroupId))
                    customHeaders.Add("x-customer-group-id", reqData.CustomerGroupId);

                // These debug lines write only the header names and the customer group id to the log.
                Logger.Debug($"TB CREATE CUSTOMER HEADER\n{JsonConvert.SerializeObject(customHeaders.Keys, Formatting.Indented)}");
                Logger.Debug($"TB CREATE CUSTOMER REQ\nCustomerGroupId: {reqData?.CustomerGroupId}");

                // reqData is serialized as the JSON body, and customHeaders carries authorization,
                // language and the optional group id.
                var result = await GPAConnectionNormal
                    .Instance.CallApiAsync<GPATrustedBillingsBaseObj>(
                        urlPath,
                        GPAAPIEnum.ContentType.JSON,
                        GPAAPIEnum.HttpMethod.POST,
                        reqData,
                        customHeaders
                    );

                if (result.IsSuccess)
                {
                    // The new customer's id arrives in the x-customer-id response header. An empty
                    // body is replaced by a fresh object so the id is still returned.
                    if (result.ResponseHeaders.TryGetValue("x-customer-id", out var respCustomerId))
                    {
                        if (result.Data == null)
                            result.Data = new GPATrustedBillingsBaseObj();

                        result.Data.RespHeaderCustomerId = respCustomerId;
                    }

                    if (result.Data != null)
                    {
                        // The returned body is marked successful whatever its own IsSuccess field
                        // held after deserialization.
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }
                    else
                    {
                        // A success with no body and no id header still reports IsSuccess true,
                        // along with the connection flags.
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
                    // A failure body from the server is passed back with the expiry and
                    // connectivity flags laid over it; its IsSuccess is left as deserialized.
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
                // Any exception, including one from the groups lookup or the POST, is logged and
                // becomes a plain failure without the expiry or connectivity flags.
                Logger.Error(ex);
                return new GPATrustedBillingsBaseObj() { IsSuccess = false };
            }
        }
    }
}
