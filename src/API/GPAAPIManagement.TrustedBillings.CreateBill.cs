/*
 * Creates a bill on the trusted-billing service by posting the request object as JSON, with
 * context passed in custom headers. CreateBillAysnc builds the URL and the session bearer token
 * and returns a failure at once if there is no token. It then adds optional customer, bank-account
 * and related-bill headers. It calls GetBillsFoldersAysnc first, and if a matching folder is
 * found, its id replaces the request's BillFolderId and is sent as a header. The connection result
 * is mapped to one response object carrying success, expired-token and disconnected flags, and any
 * exception becomes a plain failure.
 */
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.API
{
    //RESTful API của GPA
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            public async Task<GPATrustedBillingBillDataResp> CreateBillAysnc(GPATrustedBillingBilllDataObj reqData)
            {
                try
                {
                    var url = GPAAPIConfigurationsHelper.TrustedBillings("CreateBill", GPAAPIEnum.UrlParamMode.SLASH, Array.Empty<(string, string)>());
                    // The language header follows the app language, giving "vi" when GPAHelper
                    // reports Vietnamese and "en" otherwise.
                    var tblanguage = GPAHelper.IsVNLang() ? "vi" : "en";
                    var tbbearertoken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    var tbtokentype = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Strips the "TokenType " prefix wherever it appears in the stored token, so
                    // the header carries the token alone. If TokenType is null, the pattern is a
                    // single space and every space is removed.
                    tbbearertoken = tbbearertoken?.Replace($"{tbtokentype} ", string.Empty);
                    // A missing token or a token that strips to nothing ends the call here,
                    // without any request.
                    if (string.IsNullOrEmpty(tbbearertoken))
                    {
                        Logger.Error("CAN'T CREATE BILL CAUSE BEARER TOKEN IS NULL");
                        return new GPATrustedBillingBillDataResp
                        {
                            IsSuccess = false
                        }; //Khỏi lặp luôn trả kết quả done
                    }
                    var headers = new Dictionary<string, string>
                    {
                        { "Authorization", tbbearertoken },
                        { "x-language-name", tblanguage }
                    };
                    // Each optional header is added only when its value is non-empty, and a null
                    // reqData adds none of them.
                    if (!string.IsNullOrEmpty(reqData?.CustomerId))
                    {
                        headers.Add("x-customer-id", reqData.CustomerId);
                    }
                    if (!string.IsNullOrEmpty(reqData?.BankAccountId))
                    {
                        headers.Add("x-bank-account-id", reqData.BankAccountId);
                    }
                    if (!string.IsNullOrEmpty(reqData?.RelatedBillId))
                    {
                        headers.Add("x-related-bill-id", reqData.RelatedBillId);
                    }
                    //Tự check 1 thư mục bill folder trên trustedbillings -> có thì lấy landing folder check
                    //Sau đó gửi billfolder Id lên -> dashboard làm theo
                    var foldersResp = await GetBillsFoldersAysnc(string.Empty, string.Empty);
                    string folderId = string.Empty;
                    if (foldersResp != null && foldersResp.Data != null)
                    {
                        if (foldersResp.Data.Count > 0)
                        {
                            // Only an "active" folder qualifies, compared case-insensitively. Its
                            // type must be "billinggathering" or unset, and the first match in the
                            // returned order wins.
                            var folderData = foldersResp.Data.FirstOrDefault(x => (x.Status != null && x.Status.ToLower() == "active" && (x.FolderType != null && x.FolderType.ToLower() == "billinggathering" || x.FolderType == null)));
                            if (folderData != null)
                            {
                                folderId = folderData.Id;
                            }
                        }
                        else
                        {
                            //Không có file
                            Logger.Warn("BILL FOLDERS DATA IS EMPTY -> SKIP SEND BILL FOLDER ID FOR CREATE BILL");
                        }
                    }
                    else
                    {
                        //Không có file
                        Logger.Warn("CAN'T GET BILL FOLDERS -> SKIP SEND BILL FOLDER ID FOR CREATE BILL");
                    }
                    // A found folder overwrites any BillFolderId the caller set. When none is
                    // found, the caller's value is left as it was.
                    if (!string.IsNullOrEmpty(folderId))
                    {
                        if (reqData != null)
                        {
                            reqData.BillFolderId = folderId;
                        }
                    }
                    // Reads BillFolderId again so the header is sent both for a looked-up folder
                    // and for one supplied by the caller.
                    if (!string.IsNullOrEmpty(reqData?.BillFolderId))
                    {
                        headers.Add("x-bill-folder-id", reqData.BillFolderId);
                    }
                    // The headers are copied into a new dictionary with Authorization masked as
                    // "***", so the token never reaches the log.
                    Logger.Debug($"TB CREATE BILL HEADER REQ\n{JsonConvert.SerializeObject(headers.ToDictionary(h => h.Key, h => h.Key == "Authorization" ? "***" : h.Value), Formatting.Indented)}");
                    Logger.Debug($"TB CREATE BILL REQ\n{JsonConvert.SerializeObject(reqData, Formatting.Indented)}");
                    var resp = await GPAConnectionNormal.Instance.CallApiAsync<GPATrustedBillingBillDataResp>(url, GPAAPIEnum.ContentType.JSON, GPAAPIEnum.HttpMethod.POST, reqData, headers, null, null, null, null);
                    if (resp.IsSuccess)
                    {
                        if (resp.Data != null)
                        {
                            // The payload's IsSuccess is forced to true because the transport
                            // result, not the body, decides success here.
                            resp.Data.IsSuccess = true;
                            return resp.Data;
                        }
                        else
                        {
                            // A successful call with no body still yields a success object and
                            // carries the connection flags.
                            return new GPATrustedBillingBillDataResp { IsSuccess = true, IsExpiredRefreshToken = resp.IsExpiredRefreshToken, IsDisconnectedInternet = resp.IsDisconnectedInternet };
                        }
                    }
                    else
                    {//Lỗi
                        if (resp.Data != null)
                        {
                            // On failure the body is returned as deserialized, with the
                            // expired-token and disconnected flags copied from the transport
                            // result.
                            resp.Data.IsExpiredRefreshToken = resp.IsExpiredRefreshToken;
                            resp.Data.IsDisconnectedInternet = resp.IsDisconnectedInternet;
                            return resp.Data;
                        }
                        else
                        {
                            // Data is null in this branch, so Code, Description and Message always
                            // come out as empty strings.
                            return new GPATrustedBillingBillDataResp { IsSuccess = false, IsExpiredRefreshToken = resp.IsExpiredRefreshToken, IsDisconnectedInternet = resp.IsDisconnectedInternet, Code = resp.Data?.Code ?? string.Empty, Description = resp.Data?.Description ?? string.Empty, Message = resp.Data?.Message ?? string.Empty };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the folder lookup, is logged and reported
                    // only as IsSuccess false, with no flags set.
                    Logger.Error(ex);
                    return new GPATrustedBillingBillDataResp { IsSuccess = false };
                }
            }
        }
    }
}
