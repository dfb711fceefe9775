/*
 * Fetches three paged workflow lists: enterprise invitations, members and history. Each call
 * builds an endpoint URI from a configuration key, attaches the session access token and a UI
 * language code, adds an optional Base64 search header, then calls the shared connection
 * singleton. The invitation and member calls send GET with paging in the URL, while the history
 * call sends POST with paging and filters in a JSON body. On success each reads the total record
 * count from the x-total-records response header into the response object. Failures come back as a
 * fresh response with IsSuccess false, so callers check that flag rather than catching exceptions.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.API.Response.SignDigital;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using static ValleVia.API.Connection.Normal.GPAConnectionNormal;
using static ValleVia.API.GPAAPIManagement.Workflow;
using static ValleVia.Enums.GPAAPIEnum;
using static System.Net.Mime.MediaTypeNames;

namespace ValleVia.API
{
	/// <summary>
	/// Các api để thao tác gửi nhận dữ liệu với server
	/// </summary>
	public partial class GPAAPIManagement
	{
		#region Class Workflow - Được bổ sung
		/// <summary>
		/// Lấy lời mời làm việc
		/// </summary>
		public partial class Workflow
		{
			/// <summary>
			/// Lấy data danh sách lời mời
			/// </summary>
			/// <param name="pageNo"></param>
			/// <param name="recordPerPage"></param>
			/// <param name="filterData"></param>
			/// <returns></returns>
			public async Task<GPAWorkflowGetEnterpriseInvitationDataResp> GetEnterpriseInvitationDataAsync(string pageNo, string recordPerPage, GPAWorkflowGetEnterpriseInvitationDataObj? filterData)
			{
				// Any exception, including one from header parsing or the network call, is logged
				// and turned into a failed response with no token or connectivity flags set.
				try
				{
					// Server messages follow the app language: "vi" when Vietnamese is active,
					// "en" for everything else.
					var langName = GPAHelper.IsVNLang() ? "vi" : "en";

					//URI
					var uri = GPAAPIConfigurationsHelper.Workflow("GetEnterpriseInvitations", GPAAPIEnum.UrlParamMode.Mode_0, ("pageNo", pageNo), ("recordPerPage", recordPerPage));
					//

					//Header
					var token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
					var tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
					// The stored access token may carry its scheme prefix; with TokenType "Bearer"
					// and AccessToken "Bearer abc", this leaves "abc", which is the value placed
					// in the Authorization header.
					token = token.Replace($"{tokenType} ", string.Empty);
					var headers = new Dictionary<string, string>
					{
						{ "Authorization", token },
						{ "x-language-name", langName }
					};

					// Search text is optional; a null filter or empty text adds no header, so the
					// server sees an unfiltered list.
					if (filterData != null)
					{
						var searchText = filterData?.SearchText ?? string.Empty;
						if (!string.IsNullOrEmpty(searchText))
						{
							// Base64 of the UTF-8 bytes keeps non-ASCII text such as Vietnamese
							// diacritics valid inside an HTTP header; for example "abc" is sent as
							// "YWJj".
							headers.Add("x-search-text", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(searchText))); //Encode base 64
						}
					}
					//

					//Body
					string? body = null;
					//

					//API
					var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowGetEnterpriseInvitationDataResp>(uri, GPAAPIEnum.ContentType.Json, GPAAPIEnum.HttpMethod.Get, body, headers);
					if (result.IsSuccess)
					{
						// The paging total comes from this response header, not the JSON body; a
						// header value of "42" becomes TotalRecords 42, and a non-numeric value
						// makes long.Parse throw into the catch below.
						if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
						{
							if (result.Data != null)
							{
								result.Data.TotalRecords = long.Parse(totalRecords);
							}
						}
						else
						{
							// A missing header is only logged; the page data is still returned
							// with TotalRecords left as deserialized.
							GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
						}

						// IsSuccess is set here because the deserialized payload does not carry
						// the transport outcome itself.
						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						// Copying the expired-refresh-token and offline flags lets the caller tell
						// a session or network problem apart from other failures.
						return new GPAWorkflowGetEnterpriseInvitationDataResp
						{
							IsSuccess = false,
							IsExpiredRefreshToken = result.IsExpiredRefreshToken,
							IsDisconnectedInternet = result.IsDisconnectedInternet,
						};
					}
					//
				}
				catch (Exception ex)
				{
					GPAAPIManagement.Logger.Error(ex);
					return new GPAWorkflowGetEnterpriseInvitationDataResp
					{
						IsSuccess = false,
					};
				}
			}

			/// <summary>
			/// Lấy data danh sách thành viên
			/// </summary>
			/// <param name="pageNo"></param>
			/// <param name="recordPerPage"></param>
			/// <param name="filterData"></param>
			/// <returns></returns>
			public async Task<GPAWorkflowGetEnterpriseInvitationDataResp> GetMemebersAsync(string pageNo, string recordPerPage, GPAWorkflowGetEnterpriseInvitationDataObj? filterData)
			{
				// Follows the same flow as the invitation fetch, differing only in the
				// "GetMemebers" configuration key, and reuses the invitation filter and response
				// types.
				try
				{
					var langName = GPAHelper.IsVNLang() ? "vi" : "en";

					//URI
					var uri = GPAAPIConfigurationsHelper.Workflow("GetMemebers", GPAAPIEnum.UrlParamMode.Mode_0, ("pageNo", pageNo), ("recordPerPage", recordPerPage));
					//

					//Header
					var token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
					var tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
					token = token.Replace($"{tokenType} ", string.Empty);
					var headers = new Dictionary<string, string>
					{
						{ "Authorization", token },
						{ "x-language-name", langName }
					};

					if (filterData != null)
					{
						var searchText = filterData?.SearchText ?? string.Empty;
						if (!string.IsNullOrEmpty(searchText))
						{
							headers.Add("x-search-text", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(searchText))); //Encode base 64
						}
					}
					//

					//Body
					string? body = null;
					//

					//API
					var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowGetEnterpriseInvitationDataResp>(uri, GPAAPIEnum.ContentType.Json, GPAAPIEnum.HttpMethod.Get, body, headers);
					// Success handling mirrors the invitation fetch: the total is read from the
					// header, then IsSuccess is set on the payload.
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
							GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
						}

						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAWorkflowGetEnterpriseInvitationDataResp
						{
							IsSuccess = false,
							IsExpiredRefreshToken = result.IsExpiredRefreshToken,
							IsDisconnectedInternet = result.IsDisconnectedInternet,
						};
					}
					//
				}
				catch (Exception ex)
				{
					GPAAPIManagement.Logger.Error(ex);
					return new GPAWorkflowGetEnterpriseInvitationDataResp
					{
						IsSuccess = false,
					};
				}
			}

			/// <summary>
			/// Lấy data danh sách Lịch sử
			/// </summary>
			/// <param name="pageNo"></param>
			/// <param name="recordPerPage"></param>
			/// <param name="filterData"></param>
			/// <returns></returns>
			public async Task<GPAWorkflowHistoryCertificateDataResp> GetEnterpriseHistorysAsync(string pageNo, string recordPerPage, GPAWorkflowHistoryDataObj? filterData)
			{
				// Unlike the two GET lists, this history request POSTs its paging and filters as
				// JSON, while the search text is also sent in the x-search-text header.
				try
				{
					var langName = GPAHelper.IsVNLang() ? "vi" : "en";

					//URI
					GPAWorkflowHistoryDataObj? requestData = new GPAWorkflowHistoryDataObj();

					// Page number and size travel in the body here, so the URI built below is
					// given no paging pairs.
					requestData.PageNo = pageNo;
					requestData.RecordPerPage = recordPerPage;
					// With a null filter, CertificateId and SearchText stay null and the request
					// is not narrowed to one certificate or search.
					requestData.CertificateId = filterData?.CertificateId;
					requestData.SearchText = filterData?.SearchText;

					var uri = GPAAPIConfigurationsHelper.Workflow("GetSummarys", GPAAPIEnum.UrlParamMode.Mode_0);
					//

					//Header
					var token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
					var tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
					token = token.Replace($"{tokenType} ", string.Empty);
					var headers = new Dictionary<string, string>
					{
						{ "Authorization", token },
						{ "x-language-name", langName }
					};

					// requestData is created above, so whether the search header is added depends
					// only on the copied search text.
					if (requestData != null)
					{
						var searchText = requestData?.SearchText ?? string.Empty;
						if (!string.IsNullOrEmpty(searchText))
						{
							headers.Add("x-search-text", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(searchText))); //Encode base 64
						}
					}
					//

					//Body
					var body = JsonSerializer.Serialize(requestData);
					//

					//API
					var result = await GPAConnectionNormal.Instance.CallApiAsync<
						GPAWorkflowHistoryCertificateDataResp>(
						uri,
						GPAAPIEnum.ContentType.Json,
						GPAAPIEnum.HttpMethod.Post,
						body,
						headers
						);
					if (result.IsSuccess)
					{
						// As with the lists, the total count is taken from the x-total-records
						// header, and a non-numeric value throws into the catch.
						if (result.ResponseHeaders.TryGetValue("x-total-records", out string totalRecords))
						{
							result.Data.TotalRecords = long.Parse(totalRecords);
						}
						else
						{
							GPAAPIManagement.Logger.Error("NOT FOUND HEADER RESP KEY x-total-records");
						}

						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAWorkflowHistoryCertificateDataResp
						{
							IsSuccess = false,
							IsExpiredRefreshToken = result.IsExpiredRefreshToken,
							IsDisconnectedInternet = result.IsDisconnectedInternet,
						};
					}
					//
				}
				catch (Exception ex)
				{
					// Exceptions end here as a failed result with the token and connectivity flags
					// left unset.
					GPAAPIManagement.Logger.Error(ex);
					return new GPAWorkflowHistoryCertificateDataResp
					{
						IsSuccess = false,
					};
				}
			}
			#endregion
		}
	}
}
