/*
 * Static helpers for AES-CBC string encryption with PKCS7 padding, for hashing with a chosen
 * algorithm, and for lower-case hex output. Encryption writes the text through a CryptoStream into
 * a MemoryStream and returns Base64; decryption reverses this with the same key and IV. Errors are
 * logged and reported through return values instead of exceptions: an empty string from the AES
 * methods and null from the hash method.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Wpf.Ui.Controls;
using Paragraph = System.Windows.Documents.Paragraph;
using ValleVia.Enums;
using log4net;

namespace ValleVia.Helpers
{
    public class GPACryptoHelper
    {
        // Initialize Logger Files - Global Use
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACryptoHelper)));

        public static string AESEncrypt(string plainText, byte[] aesKey, byte[] aesIV)
        {
            try
            {
                using var aes = Aes.Create();

                // Key length must be 16, 24 or 32 bytes and the IV 16 bytes; other lengths throw
                // here, and the method returns an empty string.
                aes.Key = aesKey;
                aes.IV = aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using var ms = new MemoryStream();
                // The writer and crypto stream must be disposed before ms is read, because closing
                // the CryptoStream writes the final padded block. ToArray still works after ms is
                // closed along with them.
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                using (var sw = new StreamWriter(cs))
                {
                    // StreamWriter encodes as UTF-8 by default, which the StreamReader in
                    // AESDecrypt reads back the same way.
                    sw.Write(plainText);
                }

                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Encrypting an empty string still yields one padded block of Base64, so an empty
                // return from this method means failure.
                return string.Empty;
            }
        }

        public static string AESDecrypt(string cipherText, byte[] aesKey, byte[] aesIV)
        {
            try
            {
                // Invalid Base64 throws here; a wrong key typically fails the padding check while
                // reading. Both cases land in the catch.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                using var aes = Aes.Create();

                aes.Key = aesKey;
                aes.IV = aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using var ms = new MemoryStream(cipherBytes);
                using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
                using var sr = new StreamReader(cs);

                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // An empty string is also the correct result for the ciphertext of empty text, so
                // the return value alone does not separate the two cases.
                return string.Empty;
            }
        }

        /// <summary>
        /// SHA256 by default; output length follows the algorithm: 16 bytes for MD5, 20 for SHA1,
        /// 32 for SHA256, 48 for SHA384, 64 for SHA512.
        /// </summary>
        public static byte[] HashComputeBytes(byte[] input, GPACryptoEnum.HashAlgorithmType hashAlgorithmType = GPACryptoEnum.HashAlgorithmType.SHA256)
        {
            try
            {
                using HashAlgorithm hash = hashAlgorithmType switch
                {
                    GPACryptoEnum.HashAlgorithmType.MD5 => System.Security.Cryptography.MD5.Create(),
                    GPACryptoEnum.HashAlgorithmType.SHA1 => System.Security.Cryptography.SHA1.Create(),
                    GPACryptoEnum.HashAlgorithmType.SHA256 => System.Security.Cryptography.SHA256.Create(),
                    GPACryptoEnum.HashAlgorithmType.SHA384 => System.Security.Cryptography.SHA384.Create(),
                    GPACryptoEnum.HashAlgorithmType.SHA512 => System.Security.Cryptography.SHA512.Create(),
                    _ => throw new ArgumentOutOfRangeException(nameof(hashAlgorithmType), $"UNSUPPORTED ALGORITHM {hashAlgorithmType}")
                };
                // A null input, or an enum value outside the five cases, throws and returns null
                // through the catch.
                return hash.ComputeHash(input);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public static string ConvertToHex(byte[] bytes)
        {
            // BitConverter gives upper-case pairs joined by dashes, e.g. {0xAB, 0x01} → "AB-01";
            // removing the dashes and lowering gives "ab01".
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
