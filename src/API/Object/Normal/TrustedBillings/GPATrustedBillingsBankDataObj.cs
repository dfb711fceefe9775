/*
 * Bank account record returned by the billing API. It extends the billing base response, so one
 * object carries error code, message and status flags next to the account data, and the bill
 * object builds on it in turn. Null members are dropped on output.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingsBankDataObj : GPATrustedBillingsBaseObj
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("company_id")]
        public string CompanyId { get; set; }

        [JsonProperty("bank_id")]
        public string BankId { get; set; }

        [JsonProperty("bank_name")]
        public string BankName { get; set; }

        [JsonProperty("short_name")]
        public string BankShortName { get; set; }

        [JsonProperty("code")]
        public string BankCode { get; set; }

        [JsonProperty("bank_account_type")]
        public string BankAccType { get; set; }

        [JsonProperty("bank_account_state")]
        public string BankAccState { get; set; }

        [JsonProperty("bank_account_prefix_va")]
        public string BankPrefixVA { get; set; }

        [JsonProperty("account_number")]
        public string AccNumber { get; set; }

        /// <summary>
        /// Account number, holder and bank account name come from three separate keys and map to
        /// distinct properties; none is derived from another.
        /// </summary>
        [JsonProperty("account_holder")]
        public string AccHolder { get; set; }

        [JsonProperty("bank_account_name")]
        public string BankAccName { get; set; }

        [JsonProperty("otp_auth_enabled")]
        public bool? OTPAuthEnabled { get; set; }

        /// <summary>
        /// Like the other bool? members, this stays null rather than false when the key is absent,
        /// so check HasValue before reading it.
        /// </summary>
        [JsonProperty("default_enabled")]
        public bool? DefaultEnabled { get; set; }

        [JsonProperty("identity_number")]
        public string IdentityNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("bank_icon")]
        public string BankIcon { get; set; }

        [JsonProperty("bank_logo")]
        public string BankLogo { get; set; }
    }
}
