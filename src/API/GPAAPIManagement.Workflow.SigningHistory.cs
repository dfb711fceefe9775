/*
 * Adds two workflow calls. One loads a page of signing history: it posts a body with a fixed
 * connector and the current citizen id, sends the caller's filters as request headers, and reads
 * the total record count from a response header. The other fetches workflow system info with a raw
 * GET. It turns off the internet-check message for that request only and restores it in a finally
 * block. It then deserializes the JSON itself with Newtonsoft.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Auth.Login;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.API
{
	public partial class GPAAPIManagement
	{
		public partial class Workflow
		{
			/// <summary>
			/// pageNo and recordPerPage go into the query string as given; filterData only adds
			/// headers and never becomes the request body.
			/// </summary>
			public async Task<GPAWorkflowHistorySingedDataResp> SPManualLoadLocationHistoryDataAsync(string pageNo, string recordPerPage, GPAWorkflowHistoryDataObj filterData)
			{
				try
				{
					string lang = GPAHelper.IsVNLang() ? "vi" : "en";
					string endpoint = GPAAPIConfigurationsHelper.Workflow("SigningTransactions",
						GPAAPIEnum.UrlParamMode.QUERY, ("pageNo", pageNo), ("recordPerPage", recordPerPage));
					string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
					string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
					accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);
					// The body is built fresh on each call; CitizenId is null when no shared login
					// user info is loaded.
					GPAWorkflowHistoryDataObj data = new()
					{
						ConnectorName = GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID.GetDescription(),
						CitizenId = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid
					};
                    Dictionary<string, string> header = new()
                    {
						{ "Authorization", accessToken },
						{ "x-language-name", lang },
					};

					if (filterData != null)
                    {
                        // The date range is sent only when both ends are set; a single date is
                        // ignored.
                        if (!string.IsNullOrEmpty(filterData.FromDateToSearch) && !string.IsNullOrEmpty(filterData.ToDateToSearch))
						{
                            header.Add("x-from-date", filterData.FromDateToSearch);
                            header.Add("x-to-date", filterData.ToDateToSearch);
                        }
                        if (!string.IsNullOrEmpty(filterData.CAName))
						{
                            header.Add("x-ca-name", filterData.CAName);
                        }
                        // The status filter is sent by its Name, not by the whole object.
                        if (filterData.Status != null && !string.IsNullOrEmpty(filterData.Status.Name))
                        {
                            header.Add("x-criteria-status", filterData.Status.Name);
                        }
                        if (filterData.SigningAppName != null && !string.IsNullOrEmpty(filterData.SigningAppName))
                        {
                            header.Add("x-app-name", filterData.SigningAppName);
                        }
                    }

					GPAConnectionNormalResult<GPAWorkflowHistorySingedDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowHistorySingedDataResp>(
						endpoint,
						GPAAPIEnum.ContentType.JSON,
						GPAAPIEnum.HttpMethod.POST,
						data, header);
					if (result.IsSuccess)
                    {
                        // For example, a header "x-total-records: 42" sets TotalRecords to 42; a
                        // non-numeric value makes long.Parse throw, and the outer catch turns that
                        // into a failure.
                        if (result.ResponseHeaders.TryGetValue("x-total-records", out string xTotalRecords))
						{
							if (result.Data != null)
							{
								result.Data.TotalRecords = long.Parse(xTotalRecords);
							}
						}
                        else
                        {
							// A missing header is only logged; the data is still returned with
							// TotalRecords left unchanged.
							Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
						}
						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAWorkflowHistorySingedDataResp()
						{
							IsSuccess = false,
							IsExpiredRefreshToken = result.IsExpiredRefreshToken,
							IsDisconnectedInternet = result.IsDisconnectedInternet
						};
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return new GPAWorkflowHistorySingedDataResp()
					{
						IsSuccess = false,
					};
				}
			}

            public async Task<GPAWorkflowInfoServiceDataResp> GetInfoAsync(bool isShowLoading = false)
            {
                try
                {
                    string enpoint = GPAAPIConfigurationsHelper.Workflow("Info");
					GPAConnectionNormalResp resp;
					try
					{
                        // The inner try/finally restores the flag even if GetAsync throws, and the
                        // outer catch then handles the exception.
                        GPAConnectionNormal.Instance?.ShowMsgCheckInternet = false;
						// The request has no parameters and uses a form-url-encoded content type,
						// one retry and a 60-second timeout.
						resp = await GPAConnectionNormal.Instance.GetAsync(enpoint, null, GPAAPIEnum.ContentType.FORM_URL_ENCODED, retryCount: 1, timeout: TimeSpan.FromSeconds(60));
					}
                    finally
                    {
						GPAConnectionNormal.Instance?.ShowMsgCheckInternet = true;
					}
					if (resp == null)
					{
						Logger.Error("CAN'T GET WORKFLOW SYSTEM INFO CAUSE RESP IS NULL");
						return new GPAWorkflowInfoServiceDataResp() { IsSuccess = false, };
					}
					if (!resp.IsSuccess || string.IsNullOrEmpty(resp.RawResponse))
					{
                        // The status is logged both as a number and as a name, for example
                        // "404-NotFound/" followed by the raw body.
                        Logger.Error($"GET WORKFLOW SYSTEM INFO FAILED {(int)resp.StatusCode}-{resp.StatusCode}/{resp.RawResponse ?? string.Empty}");
						return new GPAWorkflowInfoServiceDataResp() { IsSuccess = false, IsDisconnectedInternet = resp.IsDisconnectedInternet };
					}
					GPAWorkflowInfoServiceDataResp data = Newtonsoft.Json.JsonConvert.DeserializeObject<GPAWorkflowInfoServiceDataResp>(resp.RawResponse);
					data?.IsSuccess = true;
                    // If the JSON is the literal null, Newtonsoft returns null, and the caller
                    // gets a fresh response with default values instead.
                    return data ?? new GPAWorkflowInfoServiceDataResp();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return new GPAWorkflowInfoServiceDataResp() { IsSuccess = false, };
                }
            }
		}
	}
}
