/*
 * Models one billing item for the trusted-billings API as Newtonsoft.Json reads and writes it. The
 * class-level setting drops null members when writing, so only fields that were set appear in the
 * output, and nearly all members are nullable and start as null. Several JsonIgnore getters turn
 * raw text into app enums: the package tier and the pricing model go through ToEnum and a switch
 * onto GPAPlanBillingV2Enum, a second tier is decided from fixed item codes, and a fee is picked
 * out of the properties JSON text. Discounts are nested ItemDiscount entries that follow the same
 * null rule.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security;

namespace ValleVia.API.Object.TrustedBillings.Normal
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingsItemDataObj
    {
        /// <summary>
        /// item_id and id are separate keys; nothing here fills one from the other.
        /// </summary>
        [JsonProperty("item_id")]
        public string? ItemId { get; set; } = null;


        [JsonProperty("id")]
        public string? Id { get; set; } = null;

        [JsonProperty("item_group_id")]
        public string? ItemGroupId { get; set; } = null;

        [JsonProperty("product_line_id")]
        public string? ProductLineId { get; set; } = null;

        [JsonProperty("industry_id")]
        public string? IndustryId { get; set; } = null;

        [JsonProperty("package_tier_id")]
        public string? PackageTierId { get; set; } = null;

        /// <summary>
        /// Computed on every read and never serialized.
        /// </summary>
        [JsonIgnore]
        public GPAPlanBillingV2Enum.PlanPackage PackageTierConverted
        {
            get
            {
                // Null or empty text returns UNKNOWN before any parsing happens.
                if (string.IsNullOrEmpty(PackageTierId))
                {
                    return GPAPlanBillingV2Enum.PlanPackage.UNKNOWN;
                }
                // ToEnum receives the PackageTierId UNKNOWN member as its fallback. The switch
                // then maps each API tier to a plan package, for example S to SMALL, Xl to
                // EX_LAGRE and PAYG to PAY_AS_YOU_GO, while UNKNOWN and any unlisted member both
                // give UNKNOWN.
                return PackageTierId.ToEnum(GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.UNKNOWN, true) switch
                {
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.BASIC => GPAPlanBillingV2Enum.PlanPackage.BASIC,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.PRO => GPAPlanBillingV2Enum.PlanPackage.PRO,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.S => GPAPlanBillingV2Enum.PlanPackage.SMALL,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.M => GPAPlanBillingV2Enum.PlanPackage.MEDIUM,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.L => GPAPlanBillingV2Enum.PlanPackage.LARGE,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.Xl => GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.PAYG => GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO,
                    GPAAPIConstants.TrustedBillingsEndpoints.PackageTierId.UNKNOWN => GPAPlanBillingV2Enum.PlanPackage.UNKNOWN,
                    _ => GPAPlanBillingV2Enum.PlanPackage.UNKNOWN,
                };
            }
        }

        [JsonProperty("pricing_model")]
        public string? PricingModel { get; set; } = null;

        /// <summary>
        /// Unlike the tier getter, this one does not treat a missing value as unknown.
        /// </summary>
        [JsonIgnore]
        public GPAPlanBillingV2Enum.BillingMode PricingModelConverted
        {
            get
            {
                if (string.IsNullOrEmpty(PricingModel))
                {
                    // Null or empty text defaults to MONTHLY, but text that ToEnum resolves to
                    // UNKNOWN gives UNKNOWN, so an empty value and an unrecognised one lead to
                    // different modes.
                    return GPAPlanBillingV2Enum.BillingMode.MONTHLY;
                }
                // MONTH and YEAR map to MONTHLY and YEARLY, TOPUP maps to TOPUP, and PAYG maps to
                // ON_DEMAND.
                return PricingModel.ToEnum(GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.UNKNOWN, true) switch
                {
                    GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.MONTH => GPAPlanBillingV2Enum.BillingMode.MONTHLY,
                    GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.YEAR => GPAPlanBillingV2Enum.BillingMode.YEARLY,
                    GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.TOPUP => GPAPlanBillingV2Enum.BillingMode.TOPUP,
                    GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.PAYG => GPAPlanBillingV2Enum.BillingMode.ON_DEMAND,
                    GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.UNKNOWN => GPAPlanBillingV2Enum.BillingMode.UNKNOWN,
                    _ => GPAPlanBillingV2Enum.BillingMode.UNKNOWN,
                };
            }


        }

        [JsonProperty("usage")]
        public string? Usage { get; set; } = null;

        [JsonProperty("repeat_every")]
        public string? RepeatEvery { get; set; } = null;

        [JsonProperty("repeat_on")]
        public string? RepeatOn { get; set; } = null;

        /// <summary>
        /// The numeric and boolean keys are nullable too, so an absent value stays distinguishable
        /// from 0 or false.
        /// </summary>
        [JsonProperty("repeat_interval_value")]
        public long? RepeatIntervalValue { get; set; } = null;

        [JsonProperty("enabled")]

        public bool? Enabled { get; set; } = null;

        [JsonProperty("company_id")]

        public string? CompanyId { get; set; } = null;

        [JsonProperty("name")]

        public string? Name { get; set; } = null;

        [JsonProperty("name_en")]

        public string? NameEN { get; set; } = null;

        [JsonProperty("is_recurring")]

        public bool? IsRecurring { get; set; } = null;

        [JsonProperty("type")]

        public string? Type { get; set; } = null;


        [JsonProperty("item_code")]
        public string? ItemCode { get; set; } = null;

        /// <summary>
        /// A second tier mapping that looks only at ItemCode, independent of PackageTierId; it can
        /// only ever return PAY_AS_YOU_GO or UNKNOWN.
        /// </summary>
        [JsonIgnore]
        public GPAPlanBillingV2Enum.PlanPackage PackageTierConvertedByItemCode
        {
            get
            {
                // Null or empty returns UNKNOWN first, so the ToUpper calls below never run on
                // null. Each branch upper-cases ItemCode with the current culture before an
                // ordinal Equals against a code's description, so a lower-case code matches a
                // description written in upper case. All three matching codes give PAY_AS_YOU_GO.
                if (string.IsNullOrEmpty(ItemCode))
                {
                    return GPAPlanBillingV2Enum.PlanPackage.UNKNOWN;
                }
                else if (ItemCode.ToUpper().Equals(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.BIZ_ON_DEMAND_1M.GetDescription()))
                {
                    return GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO;
                }
                else if (ItemCode.ToUpper().Equals(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.EDUMED_ON_DEMAND_1M.GetDescription()))
                {
                    return GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO;
                }
                else if (ItemCode.ToUpper().Equals(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.PERSONAL_ON_DEMAND_500K.GetDescription()))
                {
                    return GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO;
                }
                else
                {
                    // Any code other than the three on-demand descriptions gives UNKNOWN.
                    return GPAPlanBillingV2Enum.PlanPackage.UNKNOWN;
                }
            }
        }

        [JsonProperty("service_type")]

        public string? ServiceType { get; set; } = null;

        [JsonProperty("uom")]

        public string? Uom { get; set; } = null;

        [JsonProperty("note")]

        public string? Note { get; set; } = null;

        [JsonProperty("taxation")]

        public string? Taxation { get; set; } = null;

        [JsonProperty("tax_value")]

        public decimal? TaxValue { get; set; } = null;

        [JsonProperty("price")]

        public decimal? Price { get; set; } = null;

        [JsonProperty("unit_price")]

        public decimal? UnitPrice { get; set; } = null;

        [JsonProperty("due_date_type")]

        public string? DueDateType { get; set; } = null;

        [JsonProperty("due_date_value")]

        public long? DueDateValue { get; set; } = null;

        /// <summary>
        /// Raw JSON text kept as a string rather than a parsed object; VneIDFeeInProp reads into it
        /// on demand.
        /// </summary>
        [JsonProperty("properties")]
        public string? Properties { get; set; } = null;

        /// <summary>
        /// Returns an empty string when Properties is null or empty and a formatted fee otherwise,
        /// so callers can tell missing properties apart from a zero fee.
        /// </summary>
        [JsonIgnore]
        public string VneIDFeeInProp
        {
            get
            {
                if (string.IsNullOrEmpty(Properties))
                {
                    return string.Empty;
                }
                else
                {
                    // Order matters: VNEID_BIZ is tried before VNEID_EDUMED, and the first
                    // non-zero price wins.
                    var vneIds = new[] { "VNEID_BIZ", "VNEID_EDUMED" };
                    foreach (var vneId in vneIds)
                    {
                        // Asks GPAJsonHelper for the int price of the entry whose name equals the
                        // current key; what comes back for a missing entry is decided by that
                        // helper, and only a non-zero result is used.
                        int value = GPAJsonHelper.GetValue<int>(Properties, "name", vneId, "price");
                        if (value != 0)
                        {
                            // Example: if the BIZ lookup yields 0 and the EDUMED lookup yields
                            // 50000, the loop skips the first key and returns 50000 passed through
                            // FormatCommaNumbers.
                            return GPAHelper.FormatCommaNumbers(value);
                        }
                    }

                    // Both lookups gave 0, so the string "0" is formatted instead, which differs
                    // from the empty result returned when Properties is missing.
                    return GPAHelper.FormatCommaNumbers("0");
                }
            }
        }

        [JsonProperty("quantity")]

        public decimal? Quantity { get; set; } = null;

        [JsonProperty("tax")]

        public string? Tax { get; set; } = null;

        /// <summary>
        /// Starts as an empty list so callers can iterate without a null check; a JSON null in the
        /// payload would replace it with null.
        /// </summary>
        [JsonProperty("discount")]
        public List<ItemDiscount> Discount { get; set; } = new List<ItemDiscount>();

        /// <summary>
        /// Discount amounts come from the API; no code here computes amount_after_discount from
        /// amount and the discount list.
        /// </summary>
        [JsonProperty("amount_after_discount")]

        public decimal? AmountAfterDiscount { get; set; } = null;

        [JsonProperty("amount")]

        public decimal? Amount { get; set; } = null;

        [JsonProperty("item_pack")]

        public string? ItemPack { get; set; } = null;

        [JsonProperty("item_date")]

        public string? ItemDate { get; set; } = null;

        [JsonProperty("is_discount_item")]

        public bool? IsDiscountItem { get; set; } = null;

        /// <summary>
        /// Bound to the is_item_promo key even though the property has a different name.
        /// </summary>
        [JsonProperty("is_item_promo")]

        public bool? IsDiscountPromo { get; set; } = null;

        [JsonProperty("invoice_symbol")]

        public string? InvoiceSymbol { get; set; } = null;

        [JsonProperty("adjust_type")]

        public string? AdjustType { get; set; } = null;

        [JsonProperty("special_goods_type")]

        public string? SpecialGoodsType { get; set; } = null;

        [JsonProperty("special_goods_info")]

        public string? SpecialGoodsInfo { get; set; } = null;

        [JsonProperty("feature_id")]

        public string? FeatureId { get; set; } = null;

        /// <summary>
        /// Declared as a public field rather than a property; Newtonsoft still maps it through its
        /// JsonProperty attribute.
        /// </summary>
        [JsonProperty("alias_bill_info")]

        public string? AliasBillInfo = null;

        /// <summary>
        /// Repeats the drop-nulls rule, so discount entries that are written out omit their unset
        /// members.
        /// </summary>
        [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
        public class ItemDiscount
        {
            /// <summary>
            /// Binds the item_id key to the Name property.
            /// </summary>
            [JsonProperty("item_id")]

            public string? Name { get; set; } = null;
            [JsonProperty("value")]

            public decimal? Value { get; set; } = null;
            [JsonProperty("unit")]

            public string? Unit { get; set; } = null;
        }
    }

}
