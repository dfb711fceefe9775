/*
 * Wraps three gateway calls (uploading a file, checking an upload by its upload token, and
 * creating a workflow) behind a lazily created singleton. Each method reads the gateway access
 * token from configuration and builds the URL with GPAAPIConfigurationsHelper. Before calling
 * CallApiAsync it sets IsCheckToken and ShowLoading to false on the shared GPAConnectionNormal
 * instance, so these settings also apply to any later call through that instance until something
 * changes them. The result is mapped to GPAGetwayBaseDataResp. A failed call returns a new
 * response carrying the expired-refresh-token and disconnected-internet flags, and an exception is
 * logged and returns a bare failure.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Request.Normal.Getway;
using ValleVia.API.Response.Normal.Getway;
using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Helpers;
using System;
using System.Threading.Tasks;

namespace ValleVia.API
{
	public partial class GPAAPIManagement
	{
		public class Getway
		{
			/// <summary>
			/// Lazy&lt;T&gt; with its default mode creates the instance once, even under concurrent
			/// first access, and the private constructor leaves Instance as the only way to get
			/// one.
			/// </summary>
			private static readonly Lazy<Getway> _instance = new(() => new Getway());
			public static Getway Instance => _instance.Value;
			private Getway()
			{
				// Runs once, when the singleton is first created; the null-conditional assignment
				// is skipped if the connection instance is null.
				GPAConnectionNormal.Instance?.ShowMsgCheckInternet = true;
			}

			public async Task<GPAGetwayBaseDataResp> UploadFileAsync(GPAGetwayUploadFileDataReq uploadFileDataReq)
			{
				try
				{
					string accessToken = GPAAPIConfigurations.Instance.Getway.AccessToken;
					// QUERY mode puts the token in the query string, as access_token=<token>.
					string endpoint = GPAAPIConfigurationsHelper.Getway("UploadFile", GPAAPIEnum.UrlParamMode.QUERY,
						("access_token", accessToken));

					// These flags are set on every call because the connection object is shared
					// and other callers may have changed them.
					GPAConnectionNormal.Instance.IsCheckToken = false;
					GPAConnectionNormal.Instance.ShowLoading = false;

					GPAConnectionNormalResult<GPAGetwayBaseDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAGetwayBaseDataResp>(
						endpoint,
						GPAAPIEnum.ContentType.JSON,
						GPAAPIEnum.HttpMethod.POST,
						uploadFileDataReq);
					if (result.IsSuccess)
					{
						// The deserialized body is returned as is, with IsSuccess forced to true
						// whatever the server sent.
						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAGetwayBaseDataResp()
						{
							IsSuccess = false,
							IsExpiredRefreshToken = result.IsExpiredRefreshToken,
							IsDisconnectedInternet = result.IsDisconnectedInternet
						};
					}
				}
				catch (Exception ex)
				{
					// This path has no connectivity flags, so callers cannot tell an exception
					// apart from an ordinary failure.
					Logger.Error(ex);
					return new GPAGetwayBaseDataResp()
					{
						IsSuccess = false,
					};
				}
			}

			public async Task<GPAGetwayBaseDataResp> CheckUploadFileAsync(string tokenUploadFile)
			{
				try
				{
					string accessToken = GPAAPIConfigurations.Instance.Getway.AccessToken;
					// SLASH mode places the upload token in the path, so the access token is added
					// to the query string by hand on the next line.
					string endpoint = GPAAPIConfigurationsHelper.Getway("CheckUploadFile", GPAAPIEnum.UrlParamMode.SLASH,
						("tokenUpload", tokenUploadFile));
					endpoint += $"?access_token={accessToken}";
					GPAConnectionNormal.Instance.IsCheckToken = false;
					GPAConnectionNormal.Instance.ShowLoading = false;
					// GET with no body; only the URL carries the upload token and the access
					// token.
					GPAConnectionNormalResult<GPAGetwayBaseDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAGetwayBaseDataResp>(
						endpoint,
						GPAAPIEnum.ContentType.JSON,
						GPAAPIEnum.HttpMethod.GET);
					if (result.IsSuccess)
					{
						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAGetwayBaseDataResp()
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
					return new GPAGetwayBaseDataResp()
					{
						IsSuccess = false,
					};
				}
			}
			public async Task<GPAGetwayBaseDataResp> CreateWorkflowAsync(GPAGetwayCreateWorkflowDataReq createWorkflowDataReq)
			{
				try
				{
					string accessToken = GPAAPIConfigurations.Instance.Getway.AccessToken;
					string endpoint = GPAAPIConfigurationsHelper.Getway("CreateWorkflow", GPAAPIEnum.UrlParamMode.QUERY,
						("access_token", accessToken));
					GPAConnectionNormal.Instance.IsCheckToken = false;
					GPAConnectionNormal.Instance.ShowLoading = false;
					GPAConnectionNormalResult<GPAGetwayBaseDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPAGetwayBaseDataResp>(
						endpoint,
						GPAAPIEnum.ContentType.JSON,
						GPAAPIEnum.HttpMethod.POST,
						createWorkflowDataReq);
					if (result.IsSuccess)
					{
						result.Data.IsSuccess = true;
						return result.Data;
					}
					else
					{
						return new GPAGetwayBaseDataResp()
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
					return new GPAGetwayBaseDataResp()
					{
						IsSuccess = false,
					};
				}
			}
		}
	}
}
