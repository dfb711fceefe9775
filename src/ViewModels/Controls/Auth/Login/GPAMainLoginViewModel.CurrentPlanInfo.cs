/*
 * Copies the first current-plan record from SharedTrustedBillingCurrentPlanData into the current
 * account's plan billing model and into CertSharedDataModel. The item-properties JSON supplies
 * price and tax. The first bill quota supplies the balance and start date. The status and type
 * strings, together with the account's role, are turned into enum values.
 * SharedTrustedBillingCurrentPlanData must be filled before the call. Any exception is logged and
 * shown as an error balloon in the system tray, and the method then returns false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValleVia.API.Object.TrustedBillings.Normal;
using static ValleVia.Constants.GPAAPIConstants;
using static ValleVia.Enums.GPAPlanBillingV2Enum;
using static ValleVia.Enums.GPAAuthEnum;
using ValleVia.Helpers;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Returns true once every field has been mapped. Because the null-conditional assignments
        /// below are skipped when CurrentAccount is null, a missing account still returns true with
        /// nothing written.
        /// </summary>
        protected bool GetAccountStatisticsAsyncBak()
        {
            try
            {
                // Only element 0 of Data is read. A null Data gives a null string here, while an
                // empty Data throws on the index and goes to the catch.
                string itemPropsStr = SharedTrustedBillingCurrentPlanData?.Data?[0].ItemProperties;

                // A null or empty properties string throws here, before any shared model has been
                // changed, so the method returns false with the old plan data intact.
                ArgumentException.ThrowIfNullOrEmpty(itemPropsStr);

                // A JSON "null" deserializes to null and becomes an empty list. An empty list then
                // yields a default-constructed item, so the copies below take default values
                // rather than failing.
                List<GPATrustedBillingsItemDataObj> itemProps = JsonConvert.DeserializeObject<List<GPATrustedBillingsItemDataObj>>(itemPropsStr) ?? [];
                GPATrustedBillingsItemDataObj item = itemProps.FirstOrDefault() ?? new GPATrustedBillingsItemDataObj();

                // The assignments that follow set Id, Price, Amount, AmountAfterDiscount and tax
                // from the item's own fields. Both Amount and AmountAfterDiscount get the unit
                // price, and Discount is cleared, so no discount is shown.
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI = item;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.Id = item.ItemId;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.Price = item.UnitPrice;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.Amount = item.UnitPrice;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.AmountAfterDiscount = item.UnitPrice;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.Discount = null;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.Taxation = item.Tax;
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.ItemDataAPI.TaxValue = item.TaxValue;

                // Reads the role from SharedDataModel and falls back to personal when the account
                // or its flag is absent.
                CertSharedDataModel?.IsPersonalRole = SharedDataModel?.CurrentAccount?.IsPersonalRole ?? true;

                // Balance is the first bill quota's TotalQuota, and 0 when the quota is missing.
                decimal? balance = SharedTrustedBillingCurrentPlanData?.Data?[0].BillQuotas?[0].TotalQuota;
                string balanceDisplayStr = GPAHelper.FormatCommaNumbers(balance ?? 0);
                // The formatted string is parsed back with en-US thousands separators. For
                // example, "12,345" becomes 12345. AllowThousands does not allow a decimal point,
                // so a string such as "12,345.50" throws FormatException and ends in the catch.
                CertSharedDataModel?.BalanceLeft = long.Parse(balanceDisplayStr, NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"));
                // The same comma-formatted balance string is stored as PlanBillingCycle.
                SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.PlanBillingCycle = balanceDisplayStr.ToString();

                // A status that does not match an enum name maps to UNKNOWN. ACTIVE keeps its
                // name, INACTIVE becomes DEACTIVE, and everything else becomes UNKNOWN.
                TrustedBillingsEndpoints.PlanStatus status = GPAHelper.ToEnum(SharedTrustedBillingCurrentPlanData?.Data?[0].Status, TrustedBillingsEndpoints.PlanStatus.UNKNOWN, true)!;
                switch (status)
                {
                    case TrustedBillingsEndpoints.PlanStatus.ACTIVE:
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = PlanStatus.ACTIVE;
                        break;

                    case TrustedBillingsEndpoints.PlanStatus.INACTIVE:
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = PlanStatus.DEACTIVE;
                        break;

                    default:
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = PlanStatus.UNKNOWN;
                        break;
                }
                // A missing or unparsable date yields no value, and the StartDate already on the
                // model is then left unchanged.
                DateTime? startDate = GPADateTimeHelper.Parse(SharedTrustedBillingCurrentPlanData?.Data?[0].BillQuotas?[0].StartDate, Enums.GPAHelperEnum.DateTimePattern.IsoDateTime, Enums.GPAHelperEnum.DateTimeDelimiter.Dash);

                if (startDate.HasValue)
                    SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.StartDate = GPADateTimeHelper.Format(startDate!.Value, Enums.GPAHelperEnum.DateTimePattern.DateMonthYearFull, Enums.GPAHelperEnum.DateTimeDelimiter.Dash);

                // The type is upper-cased before matching, and a null type becomes an empty
                // string. Text that matches no PlanPackageDisplay name falls back to UNKNOWN.
                string planBillingCycle = SharedTrustedBillingCurrentPlanData?.Data?[0].Type?.ToUpper() ?? string.Empty;
                PlanPackageDisplay type = GPAHelper.ToEnum(planBillingCycle, PlanPackageDisplay.UNKNOWN, true)!;

                // BASIC and PROFESSIONAL split by role: a personal account gets BASIC or PRO, and
                // any other role gets SMALL or LARGE. STANDARD and ENTERPRISE ignore role, and the
                // remaining display values become pay-as-you-go.
                switch (type)
                {
                    case PlanPackageDisplay.UNKNOWN:
                        SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.UNKNOWN_ROLE;
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = Enums.GPAPlanBillingV2Enum.PlanPackage.UNKNOWN;
                        break;

                    case PlanPackageDisplay.BASIC:
                        // This role check reads SharedDataModel, whereas the default branch reads
                        // SharedAuthDataModel.
                        if (SharedDataModel?.CurrentAccount?.UserRole == UserRole.PERSONAL)
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.PERSONAL_BASIC;
                            SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.BASIC;
                        }
                        else
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.ENTERPRISE_SMALL;
                            SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.SMALL;
                        }
                        break;

                    case PlanPackageDisplay.PROFESSIONAL:
                        if (SharedDataModel?.CurrentAccount?.UserRole == UserRole.PERSONAL)
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.PERSONAL_PROFESSIONAL;
                            SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.PRO;
                        }
                        else
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.ENTERPRISE_LARGE;
                            SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.LARGE;
                        }
                        break;

                    case PlanPackageDisplay.STANDARD:
                        SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.ENTERPRISE_MEDIUM;
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.MEDIUM;
                        break;

                    case PlanPackageDisplay.ENTERPRISE:
                        SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.EX_LAGRE;
                        break;

                    default:
                        // A null account or role takes the enterprise branch, but the plan name is
                        // pay-as-you-go either way.
                        if (SharedAuthDataModel?.CurrentAccount?.UserRole == UserRole.PERSONAL)
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                        }
                        else
                        {
                            SharedAuthDataModel?.CurrentAccount?.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                        }
                        SharedAuthDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo.Name = PlanPackage.PAY_AS_YOU_GO;
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The name shown comes from PersonalName for personal accounts and from
                // CompanyName otherwise. A missing value gives an empty string.
                Logger.Error(ex);
                string name = string.Empty;

                if (SharedAuthDataModel?.CurrentAccount?.IsPersonalRole == true)
                {
                    name = SharedAuthDataModel?.CurrentAccount?.PersonalName ?? string.Empty;
                }
                else
                {
                    name = SharedAuthDataModel?.CurrentAccount?.CompanyName ?? string.Empty;
                }

                // When a name exists it appears on a second line under the localized message. The
                // balloon is requested with a 5000 timeout.
                if (!string.IsNullOrEmpty(name))
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"] + "\n" + name, BalloonIcon.Error, 5000);
                else
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"], BalloonIcon.Error, 5000);
                return false;
            }
        }
    }
}
