/*
 * Wraps an X.509 certificate supplied as Base64 text and exposes its fields as strings and
 * dictionaries for display. The constructor strips the BEGIN/END ACTION_CERTIFICATE marker text
 * and line breaks, decodes the Base64 and loads the certificate. On any failure it logs the error
 * and leaves _certificate null, and each member then falls back to null, empty strings or empty
 * collections instead of throwing. The distinguished-name parser feeds GetSubjectInfo and
 * GetIssuerInfo, and the field getters and GetCertificateInfo build on those two.
 * GetCertificateInfo returns one flat map of fixed keys plus prefixed name parts.
 */
using ValleVia.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace ValleVia.Helpers
{
    public class GPACertificateHelper
    {
        /// <summary>
        /// Null when construction failed; the members below check for this with null-conditional
        /// access or an explicit test.
        /// </summary>
        private readonly X509Certificate2 _certificate;

        // Initialize Logger Files - Public Use
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACertificateHelper)));

        public GPACertificateHelper(string base64Certificate)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(base64Certificate))
                    throw new ArgumentNullException(nameof(base64Certificate));

                // The marker text is not valid Base64 and would make FromBase64String throw, so it
                // is removed before decoding.
                var sanitized = base64Certificate
                    .Replace("-----BEGIN ACTION_CERTIFICATE-----", "")
                    .Replace("-----END ACTION_CERTIFICATE-----", "")
                    .Replace("\r", "")
                    .Replace("\n", "")
                    .Trim();

                var certBytes = Convert.FromBase64String(sanitized);
                _certificate = new X509Certificate2(certBytes);
            }
            catch (Exception ex)
            {
                // A blank input, bad Base64 and unreadable certificate data all end here, so
                // construction never throws and _certificate stays null.
                Logger.Error(ex);
            }
        }

        public string? Subject => _certificate?.Subject;
        public string? Issuer => _certificate?.Issuer;
        /// <summary>
        /// Hex serial in upper case; null when no certificate is loaded.
        /// </summary>
        public string? SerialNumber => _certificate?.SerialNumber?.ToUpper();
        public int? Version => _certificate?.Version;
        public DateTime? NotBefore => _certificate?.NotBefore;
        public DateTime? NotAfter => _certificate?.NotAfter;
        public string? Thumbprint => _certificate?.Thumbprint;

        /// <summary>
        /// Prefers the readable algorithm name such as sha256RSA, then falls back to the dotted
        /// OID, then to an empty string.
        /// </summary>
        public string SignatureAlgorithm =>
            _certificate?.SignatureAlgorithm?.FriendlyName
            ?? _certificate?.SignatureAlgorithm?.Value
            ?? string.Empty;

        public string PublicKeyAlgorithm =>
            _certificate?.PublicKey?.Oid?.FriendlyName
            ?? _certificate?.PublicKey?.Oid?.Value
            ?? string.Empty;

        /// <summary>
        /// With no certificate this encodes an empty byte array, which gives an empty string.
        /// </summary>
        public string PublicKey =>
            Convert.ToBase64String(_certificate?.GetPublicKey() ?? Array.Empty<byte>());

        /// <summary>
        /// SimpleName of the subject (false) or issuer (true), usually the CN value.
        /// </summary>
        public string? SubjectName =>
            _certificate?.GetNameInfo(X509NameType.SimpleName, false);
        public string? IssuerName =>
            _certificate?.GetNameInfo(X509NameType.SimpleName, true);

        /// <summary>
        /// Keys are runs of upper-case letters; a value is either a double-quoted string, with its
        /// quotes removed, or everything up to the next comma. For example "CN=Example, O=Org,
        /// C=US" gives CN→Example, O→Org, C→US. Lookups on the result ignore case.
        /// </summary>
        private static Dictionary<string, string> ParseDistinguishedName(string dn)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(dn)) return result;

            // Capture things like CN="(C) A, Inc.", O=VeriSign, C=US
            var matches = Regex.Matches(dn, @"(?<key>[A-Z]+)\s*=\s*(?<value>(\""[^\""]+\"")|([^,]+))");
            foreach (Match m in matches)
            {
                var key = m.Groups["key"].Value.Trim();
                var val = m.Groups["value"].Value.Trim().Trim('"');
                // Indexer assignment means a repeated key, such as two OU parts, keeps only the
                // last value.
                result[key] = val;
            }
            return result;
        }

        /// <summary>
        /// Never null in practice: a missing name parses as an empty string into an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string>? GetSubjectInfo() => ParseDistinguishedName(Subject ?? string.Empty);
        public Dictionary<string, string>? GetIssuerInfo() => ParseDistinguishedName(Issuer ?? string.Empty);

        /// <summary>
        /// A missing key yields an empty string; matching ignores case, so "cn" finds CN.
        /// </summary>
        public string? GetSubjectField(string key)
        {
            var dict = GetSubjectInfo();
            return dict != null
                ? dict.TryGetValue(key, out var val) ? val : ""
                : "";
        }

        public string GetIssuerField(string key)
        {
            var dict = GetIssuerInfo();
            return dict != null
                ? dict.TryGetValue(key, out var val) ? val : ""
                : "";
        }

        /// <summary>
        /// Formats each extension as multi-line text; if Format throws, the raw bytes are shown as
        /// dash-separated hex such as AB-CD-EF.
        /// </summary>
        public List<(string oid, string? friendly, string data)> GetExtensions()
        {
            var list = new List<(string oid, string? friendly, string data)>();
            if (_certificate == null) return list;

            foreach (X509Extension ext in _certificate.Extensions)
            {
                string formatted;
                try { formatted = ext.Format(true); }
                catch { formatted = BitConverter.ToString(ext.RawData); }

                list.Add((ext.Oid?.Value ?? "", ext.Oid?.FriendlyName ?? "", formatted));
            }

            return list;
        }

        /// <summary>
        /// Fixed keys come first, then a Subject.X and Issuer.X entry for each parsed name part,
        /// e.g. Subject.CN. Missing values become empty strings, and missing dates are formatted
        /// from DateTime.MinValue rather than left out.
        /// </summary>
        public Dictionary<string, string> GetCertificateInfo()
        {
            var result = new Dictionary<string, string>
            {
                ["Subject"] = Subject ?? string.Empty,
                ["Issuer"] = Issuer ?? string.Empty,
                ["SerialNumber"] = SerialNumber?.ToUpper() ?? string.Empty,
                ["Version"] = Version.ToString() ?? string.Empty,
                ["NotBefore"] = GPADateTimeHelper.Format(NotBefore ?? DateTime.MinValue, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash),
                ["NotAfter"] = GPADateTimeHelper.Format(NotAfter ?? DateTime.MinValue, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash),
                ["Thumbprint"] = Thumbprint ?? string.Empty,
                ["SignatureAlgorithm"] = SignatureAlgorithm,
                ["PublicKeyAlgorithm"] = PublicKeyAlgorithm,
                ["SubjectName"] = SubjectName ?? string.Empty,
                ["IssuerName"] = IssuerName ?? string.Empty
            };


            // Merge detailed Subject and Issuer info with prefixes
            var subjectInfo = GetSubjectInfo();
            // The prefixes keep parsed parts from overwriting the fixed keys above.
            if (subjectInfo != null)
                foreach (var kv in subjectInfo)
                    result[$"Subject.{kv.Key}"] = kv.Value;

            var issuerInfo = GetIssuerInfo();
            if (issuerInfo != null)
                foreach (var kv in issuerInfo)
                    result[$"Issuer.{kv.Key}"] = kv.Value;

            return result;
        }
    }
}
