/*
 * Wraps the trusted-billing backend calls: updating a bill, deleting a bill, reading a customer's
 * current plan, and posting a simulated payment. The first three follow one path. Each reads the
 * access token from the loaded session, strips its type prefix and builds headers with the UI
 * language and any ids. It then sends the request through GPAConnectionNormal and folds the
 * connection result's flags into a typed response. A missing token, a missing id or any exception
 * produces a response with IsSuccess false instead of a thrown error, so callers read IsSuccess,
 * IsExpiredRefreshToken and IsDisconnectedInternet. The simulator call takes no session token and
 * sends its own fixed headers.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Request.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Payment;
using ValleVia.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            // 1. Lazy cache - chỉ tạo instance khi cần, Thread-safe
            private static readonly Lazy<TrustedBillings> _instance = new(() => new TrustedBillings());

            /// <summary>
            /// Sends reqData as the JSON body of a PATCH and also copies its customer, bank-account
            /// and bill ids into headers, so the same ids travel in both places.
            /// </summary>
            public async Task<GPATrustedBillingBillDataResp?> UpdateBillAysnc(GPATrustedBillingBilllDataObj reqData)
            {
                try
                {
                    // SLASH mode is passed to the configuration helper that builds the URL from
                    // the UPDATE_BILL endpoint constant.
                    var enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.UPDATE_BILL, GPAAPIEnum.UrlParamMode.SLASH);

                    // The backend receives "vi" when the app runs in Vietnamese and "en" for every
                    // other language.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Removes the scheme prefix from the stored token. For example, TokenType
                    // "Bearer" and AccessToken "Bearer abc" give "abc", and a token without the
                    // prefix is left unchanged. If TokenType is null the pattern becomes a single
                    // space, so every space in the token is removed.
                    accessToken = accessToken?.Replace(accessTokenType + " ", string.Empty);

                    // Returns before any network call when no session is loaded or the token is
                    // empty after stripping.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T UPDATE BILL CAUSE BEARER TOKEN IS NULL");

                        return new GPATrustedBillingBillDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    // The Authorization header carries the bare token with no scheme in front of
                    // it.
                    var headers = new Dictionary<string, string> {
                        { "Authorization", accessToken},
                        { "x-language-name", langAPI }

                    };

                    // Each optional header is added only when its id is non-empty. If reqData is
                    // null, all three are skipped and the PATCH goes out with a null body.
                    if (!string.IsNullOrEmpty(reqData?.CustomerId))
                    {
                        headers.Add("x-customer-id", reqData.CustomerId);
                    }

                    if (!string.IsNullOrEmpty(reqData?.BankAccountId))
                    {
                        headers.Add("x-bank-account-id", reqData.BankAccountId);
                    }

                    if (!string.IsNullOrEmpty(reqData?.Id))
                    {
                        headers.Add("x-bill-id", reqData.Id);
                    }

                    // CallApiAsync's result exposes IsSuccess, Data and the two connection flags,
                    // and the branches below read all of them.
                    var result = await
                         GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(enpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.PATCH, body: reqData, headers: headers);

                    // On success, IsSuccess is forced to true on the deserialised body, whatever
                    // the body itself contained. The flag fields are left as they were
                    // deserialised.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            // A successful call with an empty body still gets a response object,
                            // so callers never receive null from this branch.
                            return new GPATrustedBillingBillDataResp
                            {
                                IsSuccess = true,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                    else
                    {
                        // On failure, the connection flags are copied onto the body. IsSuccess is
                        // left as the body set it.
                        if (result.Data != null)
                        {
                            result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
                            result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
                            return result.Data;
                        }
                        else
                        {
                            // With no body, the failure is reported through a fresh object that
                            // carries only the connection flags.
                            return new GPATrustedBillingBillDataResp
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, including one from the connection layer, is logged and turned
                    // into a plain failure without connection flags.
                    Logger.Error(ex);

                    return new GPATrustedBillingBillDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Deletes a bill by id, which is sent in the x-bill-id header rather than in the URL
            /// or body. The result is folded the same way as in UpdateBillAysnc.
            /// </summary>
            public async Task<GPATrustedBillingsBaseObj?> DeleteBillAysnc(string billId)
            {
                try
                {
                    // An empty id is rejected before the session is read, so no request is sent.
                    if (string.IsNullOrEmpty(billId))
                    {
                        Logger.Error("CAN NOT DELETED BILL CAUSE BILL ID IS NULL");

                        return new GPATrustedBillingsBaseObj { IsSuccess = false };
                    }

                    var enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.DELETE_BILLS, GPAAPIEnum.UrlParamMode.SLASH);

                    // The language, token stripping and token check follow the same rules as in
                    // UpdateBillAysnc.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken?.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T UPDATE BILL CAUSE BEARER TOKEN IS NULL");

                        return new GPATrustedBillingsBaseObj
                        {
                            IsSuccess = false,
                        };
                    }

                    var headers = new Dictionary<string, string> {
                        { "Authorization", accessToken},
                        { "x-language-name", langAPI }
                    };

                    if (!string.IsNullOrEmpty(billId))
                    {
                        headers.Add("x-bill-id", billId);
                    }


                    // DELETE is sent with a null body, so the server receives the bill id only
                    // through the header.
                    var result = await
                         GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsBaseObj>(enpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.DELETE, body: null, headers: headers);

                    // The result folding mirrors UpdateBillAysnc, applied to the
                    // GPATrustedBillingsBaseObj type.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingsBaseObj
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
                            return new GPATrustedBillingsBaseObj
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex);

                    return new GPATrustedBillingsBaseObj { IsSuccess = false };
                }
            }

            /// <summary>
            /// Fetches the current plan for one customer with a GET request, passing the customer
            /// id in the x-customer-id header.
            /// </summary>
            public async Task<GPATrustedBillingCurrentPlanDataResp?> GetCurrentPlanAysnc(string customerId)
            {
                try
                {
                    // An empty customer id returns a failure before the endpoint or token is
                    // looked up.
                    if (string.IsNullOrEmpty(customerId))
                    {
                        Logger.Error("CUSTOMER ID IS NULL CAN'T GET CURRENT PLAN");

                        return new GPATrustedBillingCurrentPlanDataResp { IsSuccess = false };
                    }

                    var enpoint = GPAAPIConfigurationsHelper.TrustedBillings(Constants.GPAAPIConstants.TrustedBillingsEndpoints.GET_CURRENT_PLAN, GPAAPIEnum.UrlParamMode.SLASH);

                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken?.Replace(accessTokenType + " ", string.Empty);

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        Logger.Error("CAN'T GET CURRENT PLAN CAUSE BEARER TOKEN IS NULL");

                        return new GPATrustedBillingCurrentPlanDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    // All three headers are required here, so they are built in one initializer
                    // with no conditional adds.
                    var headers = new Dictionary<string, string> {
                        { "Authorization", accessToken},
                        { "x-language-name", langAPI},
                        { "x-customer-id", customerId},
                    };

                    var result = await
                         GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingCurrentPlanDataResp>(enpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, body: null, headers: headers);

                    // Logs the deserialised body as indented JSON before the success check, so
                    // failures are logged too. A null body is logged as an empty object.
                    Logger.Debug("TB CURRENT PLAN RESP\n" + JsonConvert.SerializeObject(result.Data ?? new object(), Formatting.Indented));

                    // The result folding matches the other two methods, applied to
                    // GPATrustedBillingCurrentPlanDataResp.
                    if (result.IsSuccess)
                    {
                        if (result.Data != null)
                        {
                            result.Data.IsSuccess = true;

                            return result.Data;
                        }
                        else
                        {
                            return new GPATrustedBillingCurrentPlanDataResp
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
                            return new GPATrustedBillingCurrentPlanDataResp
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                                IsDisconnectedInternet = result.IsDisconnectedInternet,
                            };
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions, including any from the debug serialisation above, end here as a
                    // failure without connection flags.
                    Logger.Error(ex);

                    return new GPATrustedBillingCurrentPlanDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Posts a test payment transaction built from bill fields to a separate test endpoint.
            /// It needs no session token and reports only success or failure.
            /// </summary>
            public async Task<GPATrustedBillingsBaseObj?> SimulatorPaymentAysnc(GPATrustedBillingBilllDataObj reqData)
            {
                try
                {
                    // This endpoint is a literal URL, not built by GPAAPIConfigurationsHelper, so
                    // it does not follow the configured environment.
                    var enpoint = "https://openapi.example/v1/test/process/transaction";

                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    // Only the test-key and source-id headers are sent. The language value
                    // computed above is not added to them.
                    var headers = new Dictionary<string, string> {
                        { "x-test-key", "<test-key>"},
                        { "x-source-id", "<source-id>" },

                    };

                    // Maps bill fields onto the simulator request, with TotalDue sent as its
                    // ToString form. A null reqData throws here and is caught below as a failure.
                    var reqBody = new GPATrustedBillingPaymentSimulatorDataReq
                    {
                        Bank = reqData.BankName,
                        AccountNumber = reqData.AccNumber,
                        VaAccountNumber = reqData.VANumber,
                        Amount = reqData.TotalDue.ToString(),
                        Remark = reqData.Rermark,
                    };

                    // The response is deserialised as GPATrustedBillingBillDataResp, but only its
                    // success flag is used.
                    var resulPaymentSimulator = await
                         GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(enpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST, body: reqBody, headers: headers);

                    // Collapses the outcome to a bare IsSuccess. The response body and the
                    // connection flags are discarded.
                    return (resulPaymentSimulator != null && resulPaymentSimulator.IsSuccess) ? new GPATrustedBillingsBaseObj { IsSuccess = true } : new GPATrustedBillingsBaseObj { IsSuccess = false };
                }
                catch (System.Exception ex)
                {
                    // Logs the exception and reports failure without connection flags.
                    Logger.Error(ex);

                    return new GPATrustedBillingsBaseObj { IsSuccess = false };
                }
            }
        }
    }
}
