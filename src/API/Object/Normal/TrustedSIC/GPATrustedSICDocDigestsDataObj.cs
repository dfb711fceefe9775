/*
 * Pairs a list of hash strings with an algorithm OID that starts from a constant, so a caller that
 * sets only Hashes still sends an algorithm.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICDocDigestsDataObj
    {
        [JsonProperty("hashes")]
        public List<string>? Hashes { get; set; }

        /// <summary>
        /// default is "2.16.840.1.101.3.4.2.1" (SHA-256)
        /// </summary>
        [JsonProperty("hashAlgorithmOID")]
        public string? HashAlgorithmOID { get; set; } = Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA256;
    }
}
