/*
 * Describes one selectable amount/signature option. One constructor derives the amount from a
 * signature count and a per-signature price. The other takes the amount directly, together with
 * the API item data it came from, and leaves `Signatures` at 0.
 */
using ValleVia.API.Object.TrustedBillings.Normal;

namespace ValleVia.Models.PlanBillingV2
{
    public class GPAPlanBillingAmountSignatureOptionV2Model
    {
        public long Amount { get; set; }

        public long Signatures { get; set; }

        public bool IsCustomize { get; set; }

        public bool IsNotAddFunds { get; set; }

        public GPATrustedBillingsItemDataObj TBItemDataAPI { get; set; } = new GPATrustedBillingsItemDataObj();

        public GPAPlanBillingAmountSignatureOptionV2Model(long signatures, long perSignature, bool isCustomize = false)
        {
            Signatures = signatures;
            // The amount is the count times the price, for example 10 signatures at 500 each gives
            // 5000. A per-signature price of zero or less yields 0 whatever the count.
            Amount = perSignature > 0 ? (signatures * perSignature) : 0;
            IsCustomize = isCustomize;
        }

        public GPAPlanBillingAmountSignatureOptionV2Model(long amount, GPATrustedBillingsItemDataObj tbItemDataAPI, bool isCustomize = false, bool isNotAddFunds = false)
        {
            TBItemDataAPI = tbItemDataAPI;
            Amount = amount;
            IsCustomize = isCustomize;
            IsNotAddFunds = isNotAddFunds;
        }
    }
}
