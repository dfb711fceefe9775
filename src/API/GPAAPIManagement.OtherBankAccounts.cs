/*
 * Fetches the signed-in user's bank accounts from the trusted-billing service and uses each
 * returned bank code to tag the matching entry in the shared bank-information list held by
 * GPALanguagesHelper. The method reads the access token from the loaded session, strips the
 * token-type prefix, and sends it with a language header through the GPAConnectionNormal
 * singleton. On a successful reply it maps each upper-cased code to one fixed full bank name and
 * writes the code onto that entry, so the change stays visible to later readers of that list.
 * Every path returns a response object instead of throwing, with IsSuccess and the connection
 * flags telling callers what happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Authentication;
using ValleVia.API.Object.Normal.Checking;
using ValleVia.API.Object.Normal.Common;
using ValleVia.API.Object.Normal.GPAConnection;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.Lockers;
using ValleVia.API.Object.Normal.Payment;
using ValleVia.API.Object.Normal.Scan;
using ValleVia.API.Object.Normal.UserProfile;
using ValleVia.API.Object.Normal.Post;
using ValleVia.API.Object.Normal.SMEconomy;
using ValleVia.API.Object.Normal.TaxPayment;
using ValleVia.API.Response.Normal.Authenticate;
using ValleVia.API.Response.Normal.Checking;
using ValleVia.API.Response.Normal.Common;
using ValleVia.API.Response.Normal.GPAConnection;
using ValleVia.API.Response.Normal.Keycloak;
using ValleVia.API.Response.Normal.Lockers;
using ValleVia.API.Response.Normal.Payment;
using ValleVia.API.Response.Normal.Scan;
using ValleVia.API.Response.Normal.UserProfile;
using ValleVia.API.Response.Normal.Post;
using ValleVia.API.Response.Normal.SMEconomy;
using ValleVia.API.Response.Normal.TaxPayment;
using ValleVia.Enums;
using ValleVia.Exceptions.API;
using ValleVia.GlobalConfigurations;
using ValleVia.GlobalEvents;
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Models.Authentication;
using ValleVia.Models.Payment;
using ValleVia.Models.ZaloGPA;
using ValleVia.Models.ZaloPay;
using ValleVia.Services;
using static ValleVia.Enums.GPAAPIEnum;
using Type = System.Type;

namespace ValleVia.API
{
    public partial class GPAAPIManagement
    {
        public partial class TrustedBillings
        {
            /// <summary>
            /// Returns the service's response object, or a new one built here when there is no
            /// body, no token or an exception. IsExpiredRefreshToken and IsDisconnectedInternet are
            /// copied from the call wrapper on the paths that reach the network. Apart from the
            /// network call, its only side effect is setting BankCode on entries of
            /// GPALanguagesHelper.Instance.BankInformations.
            /// </summary>
            public static async Task<Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp>
                GetBankAccountsAsync()
            {
                // The try covers the URL helper, the session lookup, the network call and the
                // mapping loop, so a failure in any of them ends in the catch block below.
                try
                {
                    // The endpoint address comes from the configuration helper using the
                    // "GetBankAccounts" key and the slash parameter mode; the exact URL shape is
                    // decided by that helper.
                    var apiUrl = GPAAPIConfigurationsHelper.TrustedBillings(
                        "GetBankAccounts", UrlParamMode.SLASH);

                    // LANGUAGE NAME
                    var languageName = GPAHelper.IsVNLang() ? "vi" : "en";

                    // BEARER TOKEN
                    var token = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken;
                    // The token type is read from the same session token object as the access
                    // token, and may be null if the session or token is missing.
                    var tokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType;
                    // Removes the type prefix plus its trailing space, so an access token "Bearer
                    // abc" with type "Bearer" becomes "abc". A token without that prefix is left
                    // unchanged. When tokenType is null, the interpolated search text is a single
                    // space, so every space in the token is removed.
                    token = token?.Replace($"{tokenType} ", string.Empty);

                    // A missing session, a missing token, or a token that is empty after stripping
                    // all stop here before any network call.
                    if (string.IsNullOrEmpty(token))
                    {
                        // Only this log line records why the call ended, because the returned
                        // object carries no reason.
                        Logger.Error(
                            $"CAN'T GET BANK ACCOUNT CAUSE BEARER TOKEN IS NULL");
                        // IsExpiredRefreshToken and IsDisconnectedInternet keep their defaults
                        // here, so callers see a plain failure with neither flag set.
                        return new Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp
                        {
                            IsSuccess = false
                        };
                    }

                    // The Authorization header holds the bare token without a scheme word, because
                    // the prefix was stripped above. x-language-name is "vi" when GPAHelper
                    // reports Vietnamese and "en" otherwise.
                    var httpHeaders = new Dictionary<string, string>
                    {
                        { "Authorization", token },
                        { "x-language-name", languageName }
                    };

                    // CALL API
                    var apiResult = await GPAConnectionNormal.Instance
                        .CallApiAsync<Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp>(apiUrl, headers: httpHeaders);
                    // IsSuccess on the wrapper describes the transport-level outcome. The body's
                    // own IsSuccess is set separately on each branch below.
                    if (apiResult.IsSuccess)
                    {
                        // A successful call can still arrive without a deserialized body, which is
                        // handled after this block.
                        if (apiResult.Data != null)
                        {
                            // The body's flag is forced to true here regardless of what was
                            // deserialized into it, so callers can test the returned object
                            // directly.
                            apiResult.Data.IsSuccess = true;
                            // With a null Data list, the null-conditional gives a null count, the
                            // comparison is false, and the loop is skipped. An empty list is
                            // skipped the same way.
                            if (apiResult.Data.Data?.Count > 0)
                            {
                                // The account items themselves are never modified. The loop only
                                // uses their codes to update the shared bank-information entries.
                                foreach (var item in apiResult.Data.Data)
                                {
                                    var bankCode = item.BankCode;
                                    // A null or empty code cannot be matched to any case. It is
                                    // logged with the item Id and the loop moves on to the next
                                    // account.
                                    if (string.IsNullOrEmpty(bankCode))
                                    {
                                        // This warning is the only trace of a skipped item;
                                        // unknown non-empty codes further down are not logged.
                                        Logger.Warn($"{item.Id} BANK CODE IS EMPTY");
                                        continue;
                                    }

                                    // Upper-casing makes the match independent of case, so a
                                    // lower-case code still reaches its upper-case label. ToUpper
                                    // uses the current culture, and surrounding spaces are not
                                    // trimmed, so a code with padding matches no label.
                                    var bankCodeStr = bankCode.ToUpper();
                                    // Each case looks up the first entry whose FullName equals one
                                    // fixed Vietnamese name and assigns bankCode to it. It assigns
                                    // the original spelling from the response, not bankCodeStr, so
                                    // a code sent in lower case is stored in lower case. If two
                                    // accounts share a code, the same entry is written twice with
                                    // the same value.
                                    switch (bankCodeStr)
                                    {
                                        case "ACB":
                                            // BankInformations may be null, in which case the
                                            // null-conditional yields null and the next line
                                            // leaves the switch. FullName matching is exact and
                                            // ordinal, so any spelling difference in the loaded
                                            // list means no match.
                                            var bankAccbInfs = GPALanguagesHelper.Instance.BankInformations?
                                                .FirstOrDefault(x =>
                                                    x.FullName == "Ngân hàng TMCP Á Châu (ACB)");
                                            // A null result, whether from a missing list or no
                                            // matching name, ends this case without changes. The
                                            // same guard follows every lookup below.
                                            if (bankAccbInfs == null) break;
                                            // This writes into an object owned by the
                                            // GPALanguagesHelper singleton, not into the response.
                                            // The new code remains on that entry after this method
                                            // returns and is seen by any other code that reads the
                                            // list.
                                            bankAccbInfs.BankCode = bankCode;
                                            break;
                                        case "MBB":
                                            var bankMbbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Quân đội (MB)");
                                            if (bankMbbInfs == null) break;
                                            bankMbbInfs.BankCode = bankCode;
                                            break;
                                        case "ABB":
                                            var bankAbbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP An Bình (ABBANK)");
                                            if (bankAbbInfs == null) break;
                                            bankAbbInfs.BankCode = bankCode;
                                            break;
                                        case "VBA":
                                            var bankVbaInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng Nông nghiệp và Phát triển nông thôn Việt Nam (Agribank)");
                                            if (bankVbaInfs == null) break;
                                            bankVbaInfs.BankCode = bankCode;
                                            break;
                                        case "BIDV":
                                            var bankBidvInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Đầu tư và Phát triển Việt Nam (BIDV)");
                                            if (bankBidvInfs == null) break;
                                            bankBidvInfs.BankCode = bankCode;
                                            break;
                                        case "HDB":
                                            var bankHdbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Phát triển TP.HCM (HDBank)");
                                            if (bankHdbInfs == null) break;
                                            bankHdbInfs.BankCode = bankCode;
                                            break;
                                        // This label contains a space, so it matches only when the
                                        // service sends the code with that exact inner space.
                                        case "HONG LEONG":
                                            var bankHlbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TNHH MTV Hong Leong Việt Nam (HLBVN)");
                                            if (bankHlbInfs == null) break;
                                            bankHlbInfs.BankCode = bankCode;
                                            break;
                                        case "HSBC":
                                            var bankHsbcInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TNHH MTV HSBC (Việt Nam)");
                                            if (bankHsbcInfs == null) break;
                                            bankHsbcInfs.BankCode = bankCode;
                                            break;
                                        // Codes are matched as whole strings only. A code that
                                        // merely contains a label, or is a shorter form of one,
                                        // falls to the default branch.
                                        case "KIENLONGBANK":
                                            var bankKlbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Kiên Long (Kienlongbank)");
                                            if (bankKlbInfs == null) break;
                                            bankKlbInfs.BankCode = bankCode;
                                            break;
                                        case "LPB":
                                            var bankLpbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Lộc Phát Việt Nam (LPBank)");
                                            if (bankLpbInfs == null) break;
                                            bankLpbInfs.BankCode = bankCode;
                                            break;
                                        case "MSB":
                                            var bankMsbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng TMCP Hàng Hải Việt Nam (MSB)");
                                            if (bankMsbInfs == null) break;
                                            bankMsbInfs.BankCode = bankCode;
                                            break;
                                        case "OCB":
                                            var bankOcbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Phương Đông (OCB)");
                                            if (bankOcbInfs == null) break;
                                            bankOcbInfs.BankCode = bankCode;
                                            break;
                                        case "PVCOMBANK":
                                            var bankPvcbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Đại Chúng Việt Nam (PVcomBank)");
                                            if (bankPvcbInfs == null) break;
                                            bankPvcbInfs.BankCode = bankCode;
                                            break;
                                        case "STB":
                                            var bankSctInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Sài Gòn Thương tín (Sacombank)");
                                            if (bankSctInfs == null) break;
                                            bankSctInfs.BankCode = bankCode;
                                            break;
                                        case "SBV":
                                            var bankSbvInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng Hợp tác xã Việt Nam (Co-opbank)");
                                            if (bankSbvInfs == null) break;
                                            bankSbvInfs.BankCode = bankCode;
                                            break;
                                        case "SEAB":
                                            var bankSeabInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Đông Nam Á (SeABank)");
                                            if (bankSeabInfs == null) break;
                                            bankSeabInfs.BankCode = bankCode;
                                            break;
                                        case "SHB":
                                            var bankShbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Sài Gòn - Hà Nội (SHB)");
                                            if (bankShbInfs == null) break;
                                            bankShbInfs.BankCode = bankCode;
                                            break;
                                        case "SHINHANBANK":
                                            var bankShinhanBankInfs = GPALanguagesHelper.Instance.BankInformations
                                                ?.FirstOrDefault(x =>
                                                    x.FullName ==
                                                    "Ngân hàng TNHH Một Thành Viên ShinhanBank Việt Nam (SVB)");
                                            if (bankShinhanBankInfs == null) break;
                                            bankShinhanBankInfs.BankCode = bankCode;
                                            break;
                                        // This label also contains an inner space and needs the
                                        // code to contain it exactly.
                                        case "STANDARD CHARTERED":
                                            var bankScbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng TNHH MTV Standard Chartered Việt Nam (SCB)");
                                            if (bankScbInfs == null) break;
                                            bankScbInfs.BankCode = bankCode;
                                            break;
                                        case "TCB":
                                            var bankTcbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng TMCP Kỹ Thương Việt Nam (Techcombank)");
                                            if (bankTcbInfs == null) break;
                                            bankTcbInfs.BankCode = bankCode;
                                            break;
                                        case "TPBANK":
                                            var bankTpInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Tiên Phong (TPBank)");
                                            if (bankTpInfs == null) break;
                                            bankTpInfs.BankCode = bankCode;
                                            break;
                                        case "UOB":
                                            var bankUobInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng TNHH MTV Phát triển TP.HCM (UOB)");
                                            if (bankUobInfs == null) break;
                                            bankUobInfs.BankCode = bankCode;
                                            break;
                                        case "VCB":
                                            var bankVcbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Ngoại Thương Việt Nam (Vietcombank)");
                                            if (bankVcbInfs == null) break;
                                            bankVcbInfs.BankCode = bankCode;
                                            break;
                                        case "VIB":
                                            var bankVibInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Quốc Tế Việt Nam (VIB)");
                                            if (bankVibInfs == null) break;
                                            bankVibInfs.BankCode = bankCode;
                                            break;
                                        // This label includes a space as well, so a version of the
                                        // code without the space does not match.
                                        case "BAOVIET BANK":
                                            var bankBaovietInfs = GPALanguagesHelper.Instance.BankInformations
                                                ?.FirstOrDefault(
                                                    x =>
                                                        x.FullName ==
                                                        "Ngân hàng TMCP Bảo Việt (BAOVIET Bank)");
                                            if (bankBaovietInfs == null) break;
                                            bankBaovietInfs.BankCode = bankCode;
                                            break;
                                        case "CTG":
                                            var bankCbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x => x.FullName == "Ngân hàng TMCP Xuất nhập khẩu Việt Nam (CTG)");
                                            if (bankCbInfs == null) break;
                                            bankCbInfs.BankCode = bankCode;
                                            break;
                                        case "VPB":
                                            var bankVpbInfs = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(
                                                x =>
                                                    x.FullName ==
                                                    "Ngân hàng TMCP Việt Nam Thịnh Vượng (VPBank)");
                                            if (bankVpbInfs == null) break;
                                            bankVpbInfs.BankCode = bankCode;
                                            break;
                                        // Non-empty codes not listed above are ignored silently,
                                        // with no log and no change to the shared list.
                                        default:
                                            break;
                                    }
                                }
                            }

                            // The same body object received from the call is returned, now with
                            // IsSuccess set to true. Its account items are unchanged; the mapping
                            // work shows up only in the shared bank-information list.
                            return apiResult.Data;
                        }

                        // A successful call with no body still counts as success. The returned
                        // object has no account data, and the two connection flags are copied from
                        // the wrapper.
                        return new Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp
                        {
                            IsSuccess = true,
                            IsExpiredRefreshToken = apiResult.IsExpiredRefreshToken,
                            IsDisconnectedInternet = apiResult.IsDisconnectedInternet
                        };
                    }

                    // On a failed call, a body sent by the service is kept so that its error
                    // content reaches the caller.
                    if (apiResult.Data != null)
                    {
                        // Both connection flags are copied onto the body so callers can tell an
                        // expired refresh token or a lost connection apart from other failures.
                        // The body's own IsSuccess is not set here and keeps whatever value was
                        // deserialized.
                        apiResult.Data.IsExpiredRefreshToken = apiResult.IsExpiredRefreshToken;
                        apiResult.Data.IsDisconnectedInternet = apiResult.IsDisconnectedInternet;
                        return apiResult.Data;
                    }

                    // A failure with no body gets a fresh object holding only the failure flag and
                    // the two connection flags.
                    return new Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp
                    {
                        IsSuccess = false,
                        IsExpiredRefreshToken = apiResult.IsExpiredRefreshToken,
                        IsDisconnectedInternet = apiResult.IsDisconnectedInternet
                    };
                }
                catch (Exception e)
                {
                    // The exception is logged here and not rethrown, so callers never see it.
                    Logger.Error(e);
                    // Both connection flags stay false here, so this result looks the same to
                    // callers as the missing-token result above.
                    return new Response.Normal.TrustedBillings.GPATrustedBillingGetBankAccountsDataResp
                    {
                        IsSuccess = false
                    };
                }
            }
        }
    }
}
