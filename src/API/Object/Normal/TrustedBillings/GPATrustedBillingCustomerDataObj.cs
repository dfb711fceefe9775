/*
 * Customer record of the billing API. Every member is a string or a nullable bool, and null
 * members are skipped on output. It carries several identifiers, name variants, contact data and
 * notification settings of mixed types.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingCustomerDataObj
    {
        /// <summary>
        /// Id, CustomerKey and CustomerId come from three distinct keys and are not linked or
        /// copied into one another here.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("customer_key")]
        public string CustomerKey { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("full_name")]
        public string FullName { get; set; }

        /// <summary>
        /// One of four name keys: name, full_name, buyer_full_name and full_name_en each map to
        /// their own property, and none is derived from another.
        /// </summary>
        [JsonProperty("buyer_full_name")]
        public string BuyerFullName { get; set; }

        [JsonProperty("citizen_id")]
        public string CitizenId { get; set; }

        [JsonProperty("full_name_en")]
        public string FullNameEn { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("tax_id")]
        public string TaxId { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("address_en")]
        public string AddressEn { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("message_language")]
        public string MessageLanguage { get; set; }

        [JsonProperty("customer_group_id")]
        public string CustomerGroupId { get; set; }

        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("send_payment_confirmation")]
        public bool? SendPaymentConfirmation { get; set; }

        /// <summary>
        /// The notify settings differ in type. The payment-confirmation and email flags are bool?,
        /// while the SMS setting and the one after it are strings, so they cannot be read alike.
        /// </summary>
        [JsonProperty("email_notify")]
        public bool? EmailNotify { get; set; }

        [JsonProperty("mobile_sms_notify")]
        public string MobileSmsNotify { get; set; }

        [JsonProperty("zalo_notify")]
        public string ZaloNotify { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        /// <summary>
        /// Read as bool?, so the customer type is a yes/no value or null, not a named kind.
        /// </summary>
        [JsonProperty("customer_type")]
        public bool? CustomerType { get; set; }
    }
}
