/*
 * Bill record exchanged with the billing API. It builds on the bank data class, so one object
 * holds the base error fields, the bank account details and the bill's own title, dates, amounts,
 * QR and item data. Null members are skipped on output. StatusConverted turns the raw status text
 * into the app's invoice status. Members marked JsonIgnore stay out of the JSON body.
 */
using ValleVia.API.Object.TrustedBillings.Normal;
using static ValleVia.Constants.GPAAPIConstants;
using ValleVia.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingBilllDataObj : GPATrustedBillingsBankDataObj
    {
        /// <summary>
        /// A public field rather than a property, yet Json.NET still maps it because of the
        /// attribute; it stays null when the key is missing or null.
        /// </summary>
        [JsonProperty("is_effective_immediately")]
        public bool? IsEffectiveImmediately;

        [JsonProperty("bill_type")]
        public string BillActionType { get; set; }

        [JsonProperty("is_recurring")]
        public int? IsRecurring { get; set; }

        [JsonProperty("is_draft")]
        public bool? IsDraftt { get; set; }

        [JsonProperty("va_number")]
        public string VANumber { get; set; }

        [JsonProperty("qr_code")]
        public string QRCodeData { get; set; }

        /// <summary>
        /// Typed as object, so whatever JSON value arrives is kept in the form Json.NET creates,
        /// and readers must check its type before use.
        /// </summary>
        [JsonProperty("qr_code_expired_time")]
        public object QRCodeExpiredTime { get; set; }

        [JsonProperty ("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("bill_title")]
        public string BillTitle { get; set; }

        [JsonProperty("bill_no")]
        public string? BillNo { get; set; }

        [JsonProperty("issue_date")]
        public string? IssueDate { get; set; }

        [JsonProperty("due_date")]
        public string? DueDate { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("referral_code")]
        public string ReferralCode { get; set; }

        /// <summary>
        /// The amounts are decimal? and read as sent. None is computed from the others here; for
        /// example, TotalDue is not worked out from Subtotal, Discount and Tax in this class.
        /// </summary>
        [JsonProperty("discount")]
        public decimal? Discount { get; set; }

        [JsonProperty("subtotal")]
        public decimal? Subtotal { get; set; }

        [JsonProperty("tax")]
        public decimal? Tax { get; set; }

        [JsonProperty("total_due")]
        public decimal? TotalDue { get; set; }

        [JsonProperty("sending_method")]
        public string SendingMethod { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Computed on each read and excluded from JSON; nothing is stored, so a change to Status
        /// shows up at once.
        /// </summary>
        [JsonIgnore]
        public ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus StatusConverted
        {
            get
            {
                // A null or empty status returns UNKNOWN before any parse, so the IN_PROGRESS
                // default below never applies to it.
                if (string.IsNullOrEmpty(this.Status))
                    return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.UNKNOWN;
                // Non-empty text goes through GPAHelper.ToEnum with IN_PROGRESS as defaultOption.
                // Each BillStatus maps to the InvoiceStatus of the same name, and any BillStatus
                // not listed falls to UNKNOWN.
                switch (GPAHelper.ToEnum<TrustedBillingsEndpoints.BillStatus>(this.Status, defaultOption: TrustedBillingsEndpoints.BillStatus.IN_PROGRESS))
                {
                    case TrustedBillingsEndpoints.BillStatus.ALL:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.ALL;
                    case TrustedBillingsEndpoints.BillStatus.DRAFT:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.DRAFT;
                    case TrustedBillingsEndpoints.BillStatus.SCHEDULED:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.SCHEDULED;
                    case TrustedBillingsEndpoints.BillStatus.CLOSED:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.CLOSED;
                    case TrustedBillingsEndpoints.BillStatus.PAID:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.PAID;
                    case TrustedBillingsEndpoints.BillStatus.POSTPAID:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.POSTPAID;
                    // The only case whose name changes: IN_PROGRESS on the billing side becomes
                    // IN_PROCESS in the app enum.
                    case TrustedBillingsEndpoints.BillStatus.IN_PROGRESS:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.IN_PROCESS;
                    default:
                        return ValleVia.Enums.GPAPlanBillingV2Enum.InvoiceStatus.UNKNOWN;
                }
            }
        }
        [JsonProperty("remark")]
        public string Rermark { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("paid_date")]
        public string PaidDate { get; set; }

        [JsonProperty("bank_account_id")]
        public string BankAccountId { get; set; }

        [JsonProperty("bill_folder_id")]
        public string BillFolderId { get; set; }

        /// <summary>
        /// A search on the bill's document id, sent as a header of the bill list.
        /// </summary>
        [JsonIgnore]
        public string? DocumentIdSearch { get; set; }

        [JsonProperty("item_id")]
        public string ItemId { get; set; }

        [JsonProperty("alias_bill_info")]
        public string AliasBillInfo { get; set; }

        [JsonProperty("item_properties")]
        public List<GPATrustedBillingsItemDataObj> ItemProperties { get; set; }

        [JsonProperty("due_date_type")]
        public string DueDateType { get; set; }

        [JsonProperty("due_date_value")]
        public int? DueDateValue { get; set; }

        [JsonProperty("account_alias")]
        public string AccountAlias { get; set; }

        /// <summary>
        /// Ignored by Json.NET, so it is neither read from nor sent in the bill JSON and must be
        /// set in code.
        /// </summary>
        [JsonIgnore]
        public string RelatedBillId { get; set; }

        /// <summary>
        /// This and ToDateToSearch start as empty strings, not null, and are never written to JSON,
        /// so reads need no null check unless a caller assigns null.
        /// </summary>
        [JsonIgnore]
        public string FromDateToSearch { get; set; } = string.Empty;

        [JsonIgnore]
        public string ToDateToSearch { get; set; } = string.Empty;
    }
}
