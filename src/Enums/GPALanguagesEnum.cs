namespace ValleVia.Enums
{
    public class GPALanguagesEnum
    {
        /// <summary>
        /// Keys of texts in the language resources (Languages/Strings.resx); a member's name is
        /// its key.
        /// </summary>
        public enum Keys
        {
            MsgBoxAuthRequestTimeout,
            MsgBoxPaymentSuccessDowngradeTo,
            MsgBoxPaymentSuccessSwitchedTo,
            MsgBoxPaymentSuccessUpgradeTo,
            MsgBoxSignError,
            MsgBoxSignExpired,
            MsgBoxSignFailed,
            MsgBoxSignRejected,
            MsgBoxSignSuccess,
            MsgPaymentSuccessActivated,
            MsgPurchaseCancelled,
            PlanBillingsBillingCycle,
            Price,
            Signatures,
            VND,
        }
    }
}
