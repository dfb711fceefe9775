/*
 * Refreshes the signed-in account's balance and plan quota from the workflow statistics API and
 * copies them into shared view-model state. LoadAccountMoney fetches the statistics, writes the
 * role, balance, days left and signatures left into CertSharedDataModel, mirrors the formatted
 * balance into the plan billing info, then queues a balance notification when a notify text is
 * set. Failures end in a system-tray balloon and a false result.
 */
using System.Diagnostics;
using System.Web;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Models;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.Views;
using log4net;
using Hardcodet.Wpf.TaskbarNotification;
using System.Security.Cryptography.X509Certificates;
using System.Security.Claims;
using ValleVia.Models.Certificates;
using static ValleVia.VCSP.VcspUtils;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Controls;
using ValleVia.API;
using ValleVia.Helpers;
using ValleVia.Models.PlanBilling;
using ValleVia.VCSP;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.Models.Auth;
using ValleVia.ViewModels.Bases;
using ValleVia.Models.Controls.Certificate;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.API.Object.Normal.Workflow;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        #region METHOD
        /// <summary>
        /// Returns true only when every step runs without error; isShowLoading is passed straight
        /// through to the statistics request.
        /// </summary>
        public async Task<bool> LoadAccountMoney(bool isShowLoading)
        {
            try
            {
                var resp = await API.GPAAPIManagement.Workflow.Instance.GetAccountStatisticsAsync(isShowLoading);
                if (!resp.IsSuccess)
                {
                    // When the refresh token has expired, the system-error balloon is skipped, but
                    // the method still returns false.
                    if (!resp.IsExpiredRefreshToken)
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                    return false;
                }

                // The role falls back to personal when no account is known, and this flag decides
                // which quota figures are read below.
                if (CertSharedDataModel != null) CertSharedDataModel.IsPersonalRole = SharedDataModel?.CurrentAccount?.IsPersonalRole ?? true;

                // The TryParse result is ignored, so a missing or unparsable balance continues as
                // zero.
                decimal.TryParse(resp.BalanceAccount?.AvailableBalance, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var balance);
                var balanceTxt = GPAHelper.FormatCommaNumbers(balance);
                // BalanceLeft is read back from the comma-formatted text with en-US thousands
                // separators, so "1,250" becomes 1250. Text that cannot be parsed this way throws
                // and ends in the catch block.
                if (CertSharedDataModel != null) CertSharedDataModel.BalanceLeft = long.Parse(balanceTxt, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
                // The plan's days and signatures left: the account's own for a personal role, the
                // enterprise quota otherwise; a missing or unparsable figure leaves the value as it was.
                bool isPersonalQuota = CertSharedDataModel?.IsPersonalRole ?? true;
                if (CertSharedDataModel != null && int.TryParse(isPersonalQuota ? resp.PlanDuration?.DaysRemaining : resp.EnterpriseQuota?.PlanDuration?.DaysRemaining, out var daysRemaining)) CertSharedDataModel.DaysRemaining = daysRemaining;
                if (CertSharedDataModel != null && int.TryParse(isPersonalQuota ? resp.Signature?.Remaining : resp.EnterpriseQuota?.Signature?.Remaining, out var signaturesLeft)) CertSharedDataModel.SignaturesLeft = signaturesLeft;

                if (SharedAuthDataModel != null && SharedAuthDataModel.CurrentAccount != null)
                {
                    // The formatted balance text is stored only when the account has a plan
                    // billing model.
                    var planBillingShared = SharedAuthDataModel.CurrentAccount.PlanBillingSharedDataV2Model;
                    if(planBillingShared != null)
                        planBillingShared.PlanInfo.PlanBillingCycle = balanceTxt.ToString(); // override to new balance
                }

                Logger.Debug($"BALANCE LEFT {CertSharedDataModel?.BalanceLeft}");

                // The server time is fetched even when no notification follows.
                var dateTime = await GPAHelper.GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                if (!string.IsNullOrEmpty(CertSharedDataModel?.NotifyBalanceContent))
                {
                    GPANotificationsService.Instance.Add(new GPANotificationModel()
                    {
                        Type = GPASettingsEnum.NotifiationsType.SYSTEM,
                        IsNew = true,
                        DateTime = dateTime,
                        TitleKey = CertSharedDataModel?.BalanceLeft == 0 ? "ZeroBalanceTitle" : "WarnBalanceTitle",
                        SubTitleKey = CertSharedDataModel?.BalanceLeft == 0 ? "ZeroBalanceContent" : "WarnBalanceContent",
                        Data = GPASettingsEnum.NotifiationsDataType.BALANCE
                    });
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                var exMessage = string.Empty;

                // For a personal role the message names the person, otherwise the company. An
                // unknown role counts as non-personal here, unlike the personal default used
                // above.
                exMessage = SharedAuthDataModel?.CurrentAccount?.IsPersonalRole ?? false ? SharedAuthDataModel?.CurrentAccount?.PersonalName ?? string.Empty : SharedAuthDataModel?.CurrentAccount?.CompanyName ?? string.Empty;
                
                // If the chosen name is empty, the balloon shows only the generic failure text.
                if (!string.IsNullOrEmpty(exMessage))
                    GPAHelper.ShowHintSystemtray($"{GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"]}\n{exMessage}", BalloonIcon.Error);
                else
                    GPAHelper.ShowHintSystemtray($"{GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"]}", BalloonIcon.Error);
                return false;
            }
        }
        #endregion
    }
}
