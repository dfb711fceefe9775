/*
 * Turns a status or kind value from several domains (members, plans, invitations, billing,
 * invoices, signing and certificate history, balance, consumption and dialog actions) into a
 * display appearance for WPF bindings. Convert tests the bound value's runtime type against each
 * enum type in turn, and the first match selects a switch that maps each member to a
 * GPAGUIEnum.Appearance level. That level is passed to GPAAppearanceHelper.AsAppearance, and its
 * result is what the binding receives. Anything that matches none of the types gets the ERROR
 * appearance, and converting back throws, so the converter supports only one-way bindings.
 */
using ValleVia.Enums;
using ValleVia.Enums;
using ValleVia.Helpers;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValleVia.Converters
{
    /// <summary>
    /// Holds no state, so one instance can be shared by any number of bindings and calls.
    /// </summary>
    public class GPAStatusToAppearanceConverter : IValueConverter
    {
        /// <summary>
        /// targetType, parameter and culture are ignored; only the runtime type and value of value
        /// decide the result, which is always produced by GPAAppearanceHelper.AsAppearance.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Type tests run top to bottom and the first match returns. A null value fails every
            // is test and falls through to the final ERROR return.
            if(value is GPASettingsEnum.MemberStatus)
            {
                // Each branch uses its own enum type, so statuses from different enums that share
                // a member name (for example ACTIVE) are matched separately and can be mapped
                // differently.
                var memberStatus = (GPASettingsEnum.MemberStatus)value;
                // For example, ACTIVE gives SUCCESS and INACTIVE gives WARN. Any other member, or
                // a number with no named member cast to this enum, reaches the discard arm and
                // gives ERROR.
                return memberStatus switch
                {
                    GPASettingsEnum.MemberStatus.ACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPASettingsEnum.MemberStatus.INACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };    
            }
            else if(value is GPAPlanBillingEnum.PlanStatus)
            {
                // Only ACTIVE and DEACTIVE are named here; every other plan status shows as ERROR.
                var planStatus = (GPAPlanBillingEnum.PlanStatus)value;
                return planStatus switch
                {
                    GPAPlanBillingEnum.PlanStatus.ACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAPlanBillingEnum.PlanStatus.DEACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if (value is GPAPlanBillingV2Enum.PlanStatus)
            {
                // This is a separate enum type from GPAPlanBillingEnum.PlanStatus and needs its
                // own branch, even though the mapping is the same.
                var planStatusV2= (GPAPlanBillingV2Enum.PlanStatus)value;
                return planStatusV2 switch
                {
                    GPAPlanBillingV2Enum.PlanStatus.ACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAPlanBillingV2Enum.PlanStatus.DEACTIVE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if(value is GPASettingsEnum.InvitationsStatus)
            {
                // PENDING and EXPIRED share WARN, and REJECTED and CANCELLED share ERROR. Removing
                // those two named arms would not change the result, because the discard arm also
                // gives ERROR.
                var invitationStatus = (GPASettingsEnum.InvitationsStatus)value;
                return invitationStatus switch
                {
                    GPASettingsEnum.InvitationsStatus.ACCEPTED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPASettingsEnum.InvitationsStatus.PENDING => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPASettingsEnum.InvitationsStatus.EXPIRED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPASettingsEnum.InvitationsStatus.REJECTED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPASettingsEnum.InvitationsStatus.CANCELLED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR)
                };
            }
            else if(value is GPAPlanBillingEnum.BillingStatus)
            {
                // OVERDUE gives WARN and UNPAID gives ERROR here, while the invoice branch below
                // maps OVERDUE to ERROR.
                var billingStatus = (GPAPlanBillingEnum.BillingStatus)value;
                return billingStatus switch
                {
                    GPAPlanBillingEnum.BillingStatus.PAID => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAPlanBillingEnum.BillingStatus.UNPAID => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAPlanBillingEnum.BillingStatus.OVERDUE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if (value is GPAPlanBillingV2Enum.InvoiceStatus)
            {
                // DRAFT is the only status in this converter that maps to SECONDARY. CLOSED and
                // OVERDUE join UNPAID as ERROR, and SCHEDULED and IN_PROCESS give WARN.
                var invoiceStatus = (GPAPlanBillingV2Enum.InvoiceStatus)value;
                return invoiceStatus switch
                {
                    GPAPlanBillingV2Enum.InvoiceStatus.PAID => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAPlanBillingV2Enum.InvoiceStatus.UNPAID => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAPlanBillingV2Enum.InvoiceStatus.CLOSED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAPlanBillingV2Enum.InvoiceStatus.SCHEDULED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAPlanBillingV2Enum.InvoiceStatus.DRAFT => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SECONDARY),
                    GPAPlanBillingV2Enum.InvoiceStatus.IN_PROCESS => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAPlanBillingV2Enum.InvoiceStatus.OVERDUE => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if(value is GPAGUIEnum.HistorySigningStatusDisplay)
            {
                // ALL is a display filter value, yet it still gets WARN, so it does not fall into
                // the ERROR default.
                var historyStatus = (GPAGUIEnum.HistorySigningStatusDisplay)value;
                return historyStatus switch
                {
                    GPAGUIEnum.HistorySigningStatusDisplay.SUCCESS => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAGUIEnum.HistorySigningStatusDisplay.FAILED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAGUIEnum.HistorySigningStatusDisplay.REJECTED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistorySigningStatusDisplay.EXPIRED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistorySigningStatusDisplay.ALL => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if (value is GPAGUIEnum.HistoryCertStatusDisplay)
            {
                // GENERATE_SESSION_SUCCESS is the only certificate status that gives INFO. The
                // waiting and verification states, together with REJECTED, EXPIRED and ALL, give
                // WARN, and UNKNOWN is listed explicitly as ERROR.
                var historyStatus = (GPAGUIEnum.HistoryCertStatusDisplay)value;
                return historyStatus switch
                {
                    GPAGUIEnum.HistoryCertStatusDisplay.SUCCESS => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAGUIEnum.HistoryCertStatusDisplay.FAILED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAGUIEnum.HistoryCertStatusDisplay.REJECTED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.EXPIRED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.WAITING_FOR_APPROVAL_IN_VNEID => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.GENERATE_SESSION_SUCCESS => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.INFO),
                    GPAGUIEnum.HistoryCertStatusDisplay.WAITING_EMAIL_VERIFY => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.WAITING_MOBILE_VERIFY => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.ALL => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.HistoryCertStatusDisplay.UNKNOWN => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    GPAGUIEnum.HistoryCertStatusDisplay.NOT_VERIFIED => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if (value is GPAGUIEnum.BalanceType)
            {
                // NORMAL gives INFO rather than SUCCESS, so a normal balance is shown as neutral,
                // not as positive.
                var balanceType = (GPAGUIEnum.BalanceType)value;
                return balanceType switch
                {
                    GPAGUIEnum.BalanceType.NORMAL => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.INFO),
                    GPAGUIEnum.BalanceType.LOW => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                    GPAGUIEnum.BalanceType.ZERO => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }
            else if (value is GPAGUIEnum.HistoryConsumeAction)
            {
                // ADDITION gives SUCCESS and SUBTRACTION gives ERROR, so the sign of a consumption
                // entry decides its colouring.
                var balanceAction = (GPAGUIEnum.HistoryConsumeAction)value;
                return balanceAction switch
                {
                    GPAGUIEnum.HistoryConsumeAction.ADDITION => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.SUCCESS),
                    GPAGUIEnum.HistoryConsumeAction.SUBTRACTION => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR),
                };
            }else if(value is GPAGUIEnum.DialogAction)
            {
                // Unlike every other branch, the default here is WARN, not ERROR. Only the two
                // listed dialog actions give INFO, and any dialog action added to the enum will
                // show as WARN until it is given an arm.
                var dialogAction = (GPAGUIEnum.DialogAction)value;
                return dialogAction switch
                {
                    GPAGUIEnum.DialogAction.CONFIRM_CLOSE_SIGN_TRUSTED_SIC => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.INFO),
                    GPAGUIEnum.DialogAction.BLOCK_APP_ACTION_WHILE_SIGNING_TRUSTED_SIC => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.INFO),
                    _ => GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.WARN),
                };
            }
            // Reached for null and for any type not tested above, including another enum type or a
            // string, so an unexpected binding shows as ERROR instead of failing.
            return GPAAppearanceHelper.AsAppearance(GPAGUIEnum.Appearance.ERROR);
        }

        /// <summary>
        /// Appearances cannot be mapped back to a status, because several statuses share one
        /// appearance.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that writes back through this converter, such as TwoWay or
            // OneWayToSource, fails here at runtime.
            throw new NotImplementedException();
        }
    }
}
