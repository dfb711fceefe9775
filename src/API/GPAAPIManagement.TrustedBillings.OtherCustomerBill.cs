/*
 * Two trusted-billings calls: one looks up a billing customer by tax id or citizen id sent as
 * headers, and one creates a bill by posting a request object. Both read the session token, strip
 * its type prefix and return a failure before any request when nothing is left. Both map the
 * connection result the same way: they prefer the server's own response object and, on failure,
 * copy the expiry and offline flags onto it. Exceptions are logged and end in the plain failure
 * object at the bottom of each method.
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
            /// Sends a GET whose identifiers travel only in headers. x-customer-id is always empty,
            /// so the lookup rests on x-tax-id and x-citizen-id. PlanPricingCustomerIdAsync fills
            /// one of these and sends the other empty.
            /// </summary>
            public async Task<GPATrustedBillingCustomerDataResp> GetCustomerAysnc(string taxId, string citizenId)
            {
                try
                {
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(GPAAPIEnum.TrustedBillingsCustomerEnum.GetCustomer,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // A null session token throws here and is caught below. A stored value that
                    // was only "type " becomes empty and is caught by the check that follows.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // Returning here means no request goes out with an empty Authorization header.
                    // The failure sets neither the expiry flag nor the offline flag.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET CUSTOMER CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingCustomerDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                        { "x-customer-id", string.Empty },
                        { "x-tax-id", taxId },
                        { "x-citizen-id", citizenId },
                    };

                    GPAConnectionNormalResult<GPATrustedBillingCustomerDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingCustomerDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.GET,
                        headers: headers
                    );

                    // There are four outcomes. Success with a body returns the server object
                    // marked successful. Success without a body still reports success, so callers
                    // must check Data. Failure with a body returns the server object with its own
                    // IsSuccess left as received, plus the connection flags. Failure without a
                    // body returns a bare failure.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingCustomerDataResp()
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // The server's failure body is kept rather than replaced, so whatever it
                        // carries reaches the caller together with the connection flags.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingCustomerDataResp()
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
                    Logger.Error(ex);
                }

                // Only a caught exception reaches this line, because every path inside the try
                // returns.
                return new GPATrustedBillingCustomerDataResp()
                {
                    IsSuccess = false,
                };
            }
            /// <summary>
            /// Posts reqData as the JSON data of the call. When BillFolderId is non-empty it is
            /// also sent as the x-bill-folder-id header. Results are mapped exactly as in
            /// GetCustomerAysnc.
            /// </summary>
            public async Task<GPATrustedBillingBillDataResp> CreateBillAysnc(GPATrustedBillingBilllDataObj reqData)
            {
                try
                {
                    string enpoint = GPAAPIConfigurationsHelper.TrustedBillings(GPAAPIEnum.TrustedBillingsBillEnum.CreateBill,
                        GPAAPIEnum.UrlParamMode.SLASH);
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    // Same stripping as in GetCustomerAysnc. A null token throws and ends in the
                    // failure at the bottom.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    // The empty-token check runs before any header or request is built, so no bill
                    // call goes out without authorization.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingBillDataResp()
                        {
                            IsSuccess = false,
                        };
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI },
                    };

                    // The null-conditional lets a null reqData pass this check without throwing.
                    // The folder header is then left out.
                    if (!string.IsNullOrEmpty(reqData?.BillFolderId))
                    {
                        headers.Add("x-bill-folder-id", reqData.BillFolderId);
                    }

                    GPAConnectionNormalResult<GPATrustedBillingBillDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(
                        enpoint,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        method: GPAAPIEnum.HttpMethod.POST,
                        data: reqData,
                        headers: headers
                    );

                    // PlanPricingCreateBill treats a success with null Data as a failure, because
                    // the bill id and QR come from Data.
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
                    Logger.Error(ex);
                }

                // Reached only after an exception was logged. The failure carries no expiry or
                // offline flag.
                return new GPATrustedBillingBillDataResp()
                {
                    IsSuccess = false,
                };
            }
        }
    }
}
