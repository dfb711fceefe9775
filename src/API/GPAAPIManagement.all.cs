/*
 * Fetches two paged workflow histories, certificate transactions and consumption history, from a
 * backend with GET requests that carry the session access token and language as headers. Each
 * method builds a URL holding the page number and page size, strips the token-type prefix from the
 * stored access token, and calls the shared connection singleton. On success it copies the
 * x-total-records response header into TotalRecords. A failed call returns a new response marked
 * unsuccessful that carries the expired-token and disconnection flags. An exception is logged and
 * yields an unsuccessful response without those flags.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Auth.Login;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
#nullable disable
namespace ValleVia.API;

public partial class GPAAPIManagement
{
  public partial class Workflow
  {
    public static async Task<GPAWorkflowHistoryCertificateDataResp> GetCertificateTransactionsAsync(
      string pageNo,
      string recordPerPage,
      GPAWorkflowHistoryDataObj filterData)
    {
      try
      {
        // Chooses "vi" when the app language is Vietnamese and "en" otherwise; the value is sent
        // in the x-language-name header.
        string language = !GPAHelper.IsVNLang() ? "en" : "vi";
        string url = GPAAPIConfigurationsHelper.Workflow("CertificateTransactions", GPAAPIEnum.UrlParamMode.NONE, new (string, string)[]
        {
          ("pageNo", pageNo),
          ("recordPerPage", recordPerPage)
        });
        string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
        string tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
        // Removes the "TokenType " prefix so only the raw token is sent, e.g. "Bearer abc" with
        // TokenType "Bearer" becomes "abc". With no loaded session or token, accessToken is null,
        // so Replace throws and the catch returns an unsuccessful response.
        accessToken = accessToken.Replace(tokenType + " ", string.Empty);
        // The body holds the connector name and the citizen id from the shared login info. Filter
        // values are not put in the body; they go into headers below.
        GPAWorkflowHistoryDataObj body = new GPAWorkflowHistoryDataObj();
        body.ConnectorName = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID);
        body.CitizenId = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", accessToken);
        headers.Add("x-language-name", language);
        if (filterData != null)
        {
          // The date range is sent only when both ends are non-empty; a single date on its own is
          // dropped.
          if (!string.IsNullOrEmpty(filterData.FromDateToSearch) && !string.IsNullOrEmpty(filterData.ToDateToSearch))
          {
            headers.Add("x-from-date", filterData.FromDateToSearch);
            headers.Add("x-to-date", filterData.ToDateToSearch);
          }
          if (!string.IsNullOrEmpty(filterData.CertificateAuthorityName))
            headers.Add("x-ca-name", filterData.CertificateAuthorityName);
          // x-criteria-status is added on every path: the status name when present, otherwise
          // "All" when the filter, its Status or the name is missing.
          if (filterData.Status != null)
          {
            if (!string.IsNullOrEmpty(filterData.Status.Name))
              headers.Add("x-criteria-status", filterData.Status.Name);
            else
              headers.Add("x-criteria-status", "All");
          }
          else
            headers.Add("x-criteria-status", "All");
        }
        else
          headers.Add("x-criteria-status", "All");
        GPAConnectionNormalResult<GPAWorkflowHistoryCertificateDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowHistoryCertificateDataResp>(url, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, body, headers, null, null, null, null);
        if (result.IsSuccess)
        {
          // The total count comes from a response header rather than the body. long.Parse throws
          // on a non-numeric value, which ends in the catch with an unsuccessful response.
          if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
          {
            GPAWorkflowHistoryCertificateDataResp certificateDataResp = result.Data;
            if (certificateDataResp != null)
              certificateDataResp.TotalRecords = long.Parse(totalRecords);
          }
          else
            GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
          // Dereferences result.Data without a null check, so a successful call with no data ends
          // in the catch branch.
          result.Data.IsSuccess = true;
          return result.Data;
        }
        GPAWorkflowHistoryCertificateDataResp failureResp = new GPAWorkflowHistoryCertificateDataResp();
        failureResp.IsSuccess = false;
        failureResp.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
        failureResp.IsDisconnectedInternet = result.IsDisconnectedInternet;
        return failureResp;
      }
      catch (Exception ex)
      {
        // Responses built here keep IsExpiredRefreshToken and IsDisconnectedInternet at their
        // defaults, unlike the failed-call path above.
        GPAAPIManagement.Logger.Error(ex);
        GPAWorkflowHistoryCertificateDataResp certificateDataResp = new GPAWorkflowHistoryCertificateDataResp();
        certificateDataResp.IsSuccess = false;
        return certificateDataResp;
      }
    }

    /// <summary>
    /// Follows the same token, URL and total-record steps as the certificate query, but sends no
    /// request body and only the Authorization and language headers.
    /// </summary>
    public async Task<GPAWorkflowConsumeHistoryDataResp> GetConsumeHistoryAsync(
      string pageNo,
      string recordPerPage,
      GPAWorkflowConsumeHistoryDataObj filterData)
    {
      try
      {
        string language = !GPAHelper.IsVNLang() ? "en" : "vi";
        string url = GPAAPIConfigurationsHelper.Workflow("ConsumeHistory", GPAAPIEnum.UrlParamMode.NONE, new (string, string)[]
        {
          ("pageNo", pageNo),
          ("recordPerPage", recordPerPage)
        });
        string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
        string tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
        accessToken = accessToken.Replace(tokenType + " ", string.Empty);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", accessToken);
        headers.Add("x-language-name", language);
        GPAConnectionNormalResult<GPAWorkflowConsumeHistoryDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowConsumeHistoryDataResp>(url, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.GET, null, headers, null, null, null, null);
        if (result.IsSuccess)
        {
          // As in the certificate query, a missing header is only logged and TotalRecords stays at
          // its default, while a non-numeric value throws into the catch.
          if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
          {
            GPAWorkflowConsumeHistoryDataResp workflowConsumeHistoryDataResp = result.Data;
            if (workflowConsumeHistoryDataResp != null)
              workflowConsumeHistoryDataResp.TotalRecords = long.Parse(totalRecords);
          }
          else
            GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
          result.Data.IsSuccess = true;
          return result.Data;
        }
        GPAWorkflowConsumeHistoryDataResp failureResp = new GPAWorkflowConsumeHistoryDataResp();
        failureResp.IsSuccess = false;
        failureResp.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
        failureResp.IsDisconnectedInternet = result.IsDisconnectedInternet;
        // Returns the failure flags from the connection result so callers can tell an expired
        // refresh token or lost connection apart from other failures.
        return failureResp;
      }
      catch (Exception ex)
      {
        GPAAPIManagement.Logger.Error(ex);
        GPAWorkflowConsumeHistoryDataResp workflowConsumeHistoryDataResp = new GPAWorkflowConsumeHistoryDataResp();
        workflowConsumeHistoryDataResp.IsSuccess = false;
        return workflowConsumeHistoryDataResp;
      }
    }
  }
}
