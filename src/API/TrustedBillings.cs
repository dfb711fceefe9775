/*
 * Fetches one page of bills for the current session, sending paging and every filter as HTTP
 * request headers on a GET call. The access token comes from the loaded session. If no token is
 * left, the method returns a failed result without calling the server. Optional values become
 * headers only when they are non-empty. On success, the total record count is read from a response
 * header into the returned data. Failures and exceptions never throw: they come back as a response
 * object with IsSuccess false.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            /// <summary>
            /// 3.5.6. Get bills
            /// </summary>
            public async Task<GPATrustedBillingGetBillDataResp> GPATrustedBillingGetBillDataRespAsync(
                string pageNo
                , string recordPerPage
                , string customerId
                , GPATrustedBillingBilllDataObj filterData
            )
            {
                try
                {
                    string _route = GPAAPIConfigurationsHelper.TrustedBillings("GetBills", GPAAPIEnum.UrlParamMode.SLASH);

                    // Any language other than Vietnamese falls back to "en" for the
                    // x-language-name header.
                    string _lang = GPAHelper.IsVNLang() ? "vi" : "en";

                    string _bearerToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    string _tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    // The token-type prefix is stripped, so the Authorization header carries only
                    // the raw token. For example, "Bearer abc" with type "Bearer" becomes "abc".
                    _bearerToken = _bearerToken?.Replace($"{_tokenType} ", string.Empty);

                    // An empty result after stripping counts the same as a missing token, so a
                    // request is never sent without authorization.
                    if (string.IsNullOrEmpty(_bearerToken))
                    {
                        Logger.Error("CAN'T GET BILL CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingGetBillDataResp
                        {
                            IsSuccess = false,
                        };
                    }

                    // With a null filterData, every filter collapses to an empty string and no
                    // filter headers are sent, leaving only the auth, language, paging and
                    // customer headers.
                    string _fromDateToSearch = filterData?.FromDateToSearch ?? string.Empty;
                    string _toDateToSearch = filterData?.ToDateToSearch ?? string.Empty;
                    string _billFolderId = filterData?.BillFolderId ?? string.Empty;
                    string _bankName = filterData?.BankName ?? string.Empty;
                    string _status = filterData?.Status ?? string.Empty;

                    // HEADERS
                    var _headers = new Dictionary<string, string>
                    {
                        {"Authorization", _bearerToken },
                        {"x-language-name", _lang }
                    };

                    if (!string.IsNullOrEmpty(_billFolderId))
                    {
                        _headers.Add("x-bill-folder-id", _billFolderId);
                    }

                    // Paging is all or nothing: if only one of pageNo or recordPerPage is given,
                    // neither header is sent and the server's default paging applies.
                    if (!string.IsNullOrEmpty(pageNo) && !string.IsNullOrEmpty(recordPerPage))
                    {
                        _headers.Add("x-page-no", pageNo);
                        _headers.Add("x-records-per-page", recordPerPage);
                    }

                    if (!string.IsNullOrEmpty(_fromDateToSearch))
                    {
                        _headers.Add("x-from-created-at", _fromDateToSearch);
                    }
                    if (!string.IsNullOrEmpty(_toDateToSearch))
                    {
                        _headers.Add("x-to-created-at", _toDateToSearch);
                    }
                    if (!string.IsNullOrEmpty(customerId))
                    {
                        _headers.Add("x-customer-id", customerId);
                    }
                    if (!string.IsNullOrEmpty(_bankName))
                    {
                        _headers.Add("x-bank-name", _bankName);
                    }
                    if (!string.IsNullOrEmpty(_status))
                    {
                        _headers.Add("x-status", _status);
                    }

                    GPAConnectionNormalResult<GPATrustedBillingGetBillDataResp> _apiRespData = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingGetBillDataResp>(
                        _route,
                        method: GPAAPIEnum.HttpMethod.GET,
                        contentType: GPAAPIEnum.ContentType.JSON,
                        headers: _headers
                    );

                    // IsSuccess reflects the connection layer's verdict; the bill data itself is
                    // not checked here beyond the null test below.
                    if (_apiRespData.IsSuccess)
                    {
                        // The count comes from a response header rather than the body. A missing
                        // header is logged, and TotalRecords keeps whatever the deserialized body
                        // gave it.
                        if (_apiRespData.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
                        {
                            if (_apiRespData.Data != null)
                            {
                                // A non-numeric header value makes long.Parse throw, which the
                                // catch below turns into a failed response.
                                _apiRespData.Data.TotalRecords = long.Parse(totalRecords);
                            }
                        }
                        else
                        {
                            Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
                        }
                        _apiRespData.Data.IsSuccess = true;
                        return _apiRespData.Data;
                    }

                    // The expired-refresh-token and disconnected flags are passed through so
                    // callers can tell a session or network problem apart from a plain failure.
                    return new GPATrustedBillingGetBillDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = _apiRespData.IsExpiredRefreshToken,
                        IsDisconnectedInternet = _apiRespData.IsDisconnectedInternet,
                    };
                }
                catch (Exception ex)
                {
                    // Results built here carry only IsSuccess false, without the session or
                    // network flags set on the failure path above.
                    Logger.Error(ex);
                    return new GPATrustedBillingGetBillDataResp
                    {
                        IsSuccess = false,
                    };
                }
            }
        }
    }
}
