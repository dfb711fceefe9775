/*
 * Fetches two paged history lists from the workflow service: signed items and certificates. Each
 * method builds an endpoint whose path carries the page number and row count, reads the session
 * token and strips its type prefix, then posts a JSON body with an optional date filter. The
 * connection result becomes a response object that carries IsSuccess together with the
 * expired-refresh-token and no-internet flags. The two methods share no state beyond the session
 * and connection singletons, and no call order is required.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Catalog;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Catalog;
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
    /// <summary>
    /// Kept out of the build: the first commit's signed and certificate histories, on an endpoint
    /// enum (GPAAPIEnum.ConfigAPIConfigTypes) and request classes (GPAWorkflowHistorySingedDataReq,
    /// GPAWorkflowHistoryCertificateDataReq) that exist nowhere here. The program reads those
    /// histories through SPManualLoadLocationHistoryDataAsync and GetCertificateTransactionsAsync.
    /// </summary>
    public partial class GPAAPIManagement
    {
        public partial class Workflow
        {
            /// <summary>
            /// Asks for one page of the signed history. pageNo and recordPerPage become the page
            /// and rows path segments, and the filter goes into the body. On success the server's
            /// object is returned with IsSuccess forced to true. Otherwise a fresh object carries
            /// only the connection's expiry and offline flags.
            /// </summary>
            public async Task<GPAWorkflowHistorySingedDataResp> GetHistorySignedListAsync(string pageNo, string recordPerPage, GPAWorkflowHistoryDataObj filterData = null)
            {
                try
                {
                    // The language header follows the app's display language: "vi" when Vietnamese
                    // is active and "en" for any other language.
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var endpoint = GPAAPIConfigurationsHelper.Workflow(GPAAPIEnum.ConfigAPIConfigTypes.HISTORY_SIGNED_LIST, GPAAPIEnum.UrlParamMode.SLASH,
                        ("page", pageNo), ("rows", recordPerPage));

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Every occurrence of the token type plus a space is removed, so "Bearer abc"
                    // with type "Bearer" becomes "abc". A token without that prefix is left
                    // unchanged. A missing session token makes this line throw, and the catch
                    // below turns that into a failure.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var dataReq = new GPAWorkflowHistorySingedDataReq
                    {
                        ConnectorName = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID),
                        IsPage = true
                    };

                    // Without a filter the body asks for an unfiltered page. With one, the
                    // preformatted from and to dates and the status code are copied in as given.
                    if (filterData != null)
                    {
                        dataReq.FromDate = filterData.FromDateFormatted;
                        dataReq.ToDate = filterData.ToDateFormatted;
                        dataReq.Status = filterData.StatusCode;
                    }

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-connector-name", GPAEnumExtension.GetDescription( GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID) },
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowHistorySingedDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: dataReq, headers: headers);

                    // On success result.Data is returned as received apart from IsSuccess. The
                    // connection's expiry and offline flags are not copied onto it.
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    // A failure still lets the caller tell an expired refresh token or a lost
                    // connection apart from other errors.
                    return new GPAWorkflowHistorySingedDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the token step, is logged and reported as
                    // a failure with neither flag set.
                    Logger.Error(ex);
                    return new GPAWorkflowHistorySingedDataResp { IsSuccess = false };
                }
            }

            /// <summary>
            /// Follows the same flow as the signed history, against the certificate-history
            /// endpoint. The body has no status filter, and the headers carry no connector name.
            /// </summary>
            public async Task<GPAWorkflowHistoryCertificateDataResp> GetHistoryCertificateListAsync(string pageNo, string recordPerPage, GPAWorkflowHistoryDataObj filterData = null)
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    var endpoint = GPAAPIConfigurationsHelper.Workflow(GPAAPIEnum.ConfigAPIConfigTypes.HISTORY_CERTIFICATE_LIST, GPAAPIEnum.UrlParamMode.SLASH,
                        ("page", pageNo), ("rows", recordPerPage));

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var dataReq = new GPAWorkflowHistoryCertificateDataReq()
                    {
                        ConnectorName = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID),
                        IsPage = true
                    };

                    if (filterData != null)
                    {
                        dataReq.FromDate = filterData.FromDateFormatted;
                        dataReq.ToDate = filterData.ToDateFormatted;
                    }

                    var headers = new Dictionary<string, string>
                    {
                        {"Authorization", accessToken},
                        {"x-language-name", langAPI}
                    };

                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowHistoryCertificateDataResp>(
                        endpoint, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST,
                        body: dataReq, headers: headers);

                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    return new GPAWorkflowHistoryCertificateDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowHistoryCertificateDataResp { IsSuccess = false };
                }
            }
        }
    }
}
