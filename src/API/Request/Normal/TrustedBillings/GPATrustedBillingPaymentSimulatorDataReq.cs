/*
 * Body for a billing payment simulator call. Every field is a nullable string with no default, so
 * with default serializer settings any unset field is sent as JSON null.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.TrustedBillings;

public class GPATrustedBillingPaymentSimulatorDataReq
{
    [JsonProperty("bank")]
    public string? Bank { get; set; }
    
    [JsonProperty("account_number")]
    public string? AccountNumber { get; set; }
    
    [JsonProperty("va_account_number")]
    public string? VaAccountNumber { get; set; }
    
    [JsonProperty("amount")]
    public string? Amount { get; set; }
    
    [JsonProperty("remark")]
    public string? Remark { get; set; }
}
