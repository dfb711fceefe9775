/*
 * Fetches the trusted-billing item groups for the signed-in session and keeps the latest
 * successful result in a selection cache. The constructor resolves the cache service from
 * App.ServiceProvider, leaving it null if no provider is set, and turns on the connection's
 * internet-check message. The call sends the session token as the Authorization header, without
 * its type prefix, together with a language header. On failure it returns the server's parsed body
 * when there is one, or a fresh failure object otherwise.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using System;
using System.Threading.Tasks;
using ValleVia.Services;
using ValleVia.API.Response.Normal.TrustedBillings;
using Microsoft.Extensions.DependencyInjection;

namespace ValleVia.API
{
	public partial class GPAAPIManagement
	{
		public partial class TrustedBillings
		{
            public static TrustedBillings Instance => _instance.Value;
            public GPAISelectionCacheService CacheService { get; }
			public TrustedBillings()
			{
				CacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();
				GPAConnectionNormal.Instance?.ShowMsgCheckInternet = true;
			}

			public async Task<GPATrustedBillingsGetItemDataResp> GetItemGroupsAsync()
			{
				try
				{
					string enpoint = GPAAPIConfigurationsHelper.TrustedBillings("GetItemGroups");
					// The header value is "vi" when GPAHelper.IsVNLang is true and "en" otherwise.
					string langAPI = GPAHelper.IsVNLang() ? "vi" : "en";
                    string accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
					string accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
					// For example, AccessToken "Bearer abc" with TokenType "Bearer" becomes "abc",
					// so the header carries the bare token.
					accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);
					// If nothing is left after the prefix is removed, the method logs and fails
					// without making a network call.
					if (string.IsNullOrEmpty(accessToken))
					{
						Logger.Error("CAN'T GET ITEMS CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingsGetItemDataResp()
                        {
                            IsSuccess = false
                        };
					}
                    GPAConnectionNormalResult<GPATrustedBillingsGetItemDataResp> result = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingsGetItemDataResp>(
						enpoint,
						GPAAPIEnum.ContentType.JSON,
						GPAAPIEnum.HttpMethod.GET,
						null, new()
						{
							{ "Authorization", accessToken},
                            { "x-language-name", langAPI }
                        });
					if (result.IsSuccess)
					{
						if (result.Data != null)
						{
							// The cache is written only when there is a body, so an empty success
							// leaves any earlier "TrustebBillingItemGroups" entry in place; the
							// write is skipped when CacheService is null.
							CacheService?.Set<GPATrustedBillingsGetItemDataResp>("TrustebBillingItemGroups", result.Data);
                            result.Data.IsSuccess = true;
                            return result.Data;
						}
						else
						{
							// A success with no body still counts as success, with an otherwise
							// empty response.
							return new GPATrustedBillingsGetItemDataResp()
							{
								IsSuccess = true,
								IsExpiredRefreshToken = result.IsExpiredRefreshToken,
								IsDisconnectedInternet = result.IsDisconnectedInternet
							};
						}
					}
					else
					{
                        // The server's error body keeps its own IsSuccess value; only the two
                        // connectivity flags are copied onto it.
                        if(result.Data != null)
                        {
							result.Data.IsExpiredRefreshToken = result.IsExpiredRefreshToken;
							result.Data.IsDisconnectedInternet = result.IsDisconnectedInternet;
							return result.Data;
                        }
                        else
                        {
							return new GPATrustedBillingsGetItemDataResp()
							{
								IsSuccess = false,
								IsExpiredRefreshToken = result.IsExpiredRefreshToken,
								IsDisconnectedInternet = result.IsDisconnectedInternet
							};
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return new GPATrustedBillingsGetItemDataResp()
					{
						IsSuccess = false,
					};
				}
			}
        }
	}
}
