/*
 * Names the hash algorithms as an enum: MD5, SHA-1 and three SHA-2 sizes.
 */
namespace ValleVia.Enums {
    public class GPACryptoEnum {
        public enum HashAlgorithmType {
            MD5, SHA1, SHA256, SHA384, SHA512
        }
    }
}
