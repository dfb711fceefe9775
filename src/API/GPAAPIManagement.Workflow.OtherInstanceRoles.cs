/*
 * Holds the shared Workflow instance and the call that lists enterprise roles. That call reads the
 * session token and strips its type prefix. It then sends a GET with auth and language headers and
 * maps the connection result into a response carrying IsSuccess and the expiry and offline flags.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static ValleVia.Constants.GPAAPIConstants;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        /// <summary>
        /// Endpoint Workflow
        /// </summary>
        public partial class Workflow
        {
            private static readonly Lazy<Workflow> _instance = new(() => new Workflow());
            /// <summary>
            /// Callers reach the Workflow calls through this single instance, as GPAHelper does
            /// with GPAAPIManagement.Workflow.Instance.
            /// </summary>
            public static Workflow Instance { get; } = new Workflow();

            /// <summary>
            /// GetEnterpriseRolesAsync
            /// </summary>
            public async Task<GPAWorkflowEnterpriseRolesDataResp?> GetEnterpriseRolesAsync(bool showLoading = false, string pageNo = "1", string recordPerPage = "10")
            {
                try
                {
                    var langAPI = GPAHelper.IsVNLang() ? "vi" : "en";

                    var endpoint = GPAAPIConfigurationsHelper.Workflow(WorkflowEndpoints.GET_ENTERPRISE_ROLES);

                    var accessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var accessTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;

                    // A missing session token makes this line throw, and the catch turns that into
                    // a failure without flags.
                    accessToken = accessToken.Replace(accessTokenType + " ", string.Empty);

                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", accessToken },
                        { "x-language-name", langAPI }
                    };

                    // A GET with no body. The connection is asked to show its loading indicator
                    // while the call runs.
                    var result = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowEnterpriseRolesDataResp>(endpoint,
                                                                                                                                 contentType: GPAAPIEnum.ContentType.JSON,
                                                                                                                                 method: GPAAPIEnum.HttpMethod.GET,
                                                                                                                                 headers: headers,
                                                                                                                                 isShowLoading: true);

                    // On success result.Data is returned as received with IsSuccess set. On
                    // failure a new object is returned, so the caller can still read the expiry
                    // and offline flags.
                    if (result.IsSuccess)
                    {
                        result.Data.IsSuccess = true;
                        return result.Data;
                    }

                    return new GPAWorkflowEnterpriseRolesDataResp()
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = result.IsExpiredRefreshToken,
                        IsDisconnectedInternet = result.IsDisconnectedInternet
                    };
                }
                catch (Exception ex)
                {
                    // Any exception is logged and becomes a failure with neither flag set.
                    Logger.Error(ex);
                    return new GPAWorkflowEnterpriseRolesDataResp()
                    {
                        IsSuccess = false
                    };
                }
            }
        }
    }
}
