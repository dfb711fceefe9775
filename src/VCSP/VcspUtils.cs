/*
 * Registers certificates in the Windows personal ("MY") store so that their private keys are
 * looked up through one of two named cryptographic providers, removes such provider-bound
 * certificates again, and keeps a settings file on disk. regCert binds a provider to a certificate
 * by setting key-provider and friendly-name properties on its context before adding it to the
 * current-user store and, on request, the local-machine store. unregAllCert and checkAndUnregCert
 * walk the same stores and delete certificates whose key-provider name matches either provider;
 * the latter keeps user-store ones whose DER bytes appear in Config.certStorage. Config and its
 * section classes are the JSON model that saveConfig serializes and protects with DPAPI, and
 * loadConfig reverses; store access goes through the P/Invoke declarations in NativeMethods.
 */
using ValleVia.Helpers;
using Newtonsoft.Json;
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Generic;

namespace ValleVia.VCSP
{
    /// <summary>
    /// Groups the configuration model, the static store and file operations in VCSP_Utils, and
    /// their native declarations; it holds no state of its own beyond the logger.
    /// </summary>
    public class VcspUtils
    {
        /// <summary>
        /// Shared by every method in the file; the logger name is whatever the helper derives from
        /// this type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(VcspUtils)));

        /// <summary>
        /// Issuer name parts stored per certificate; the property names double as the JSON keys,
        /// since no naming strategy or attribute renames them.
        /// </summary>
        public class IssuerDN
        {
            public string C { get; set; } = string.Empty;
            public string CN { get; set; } = string.Empty;
            public string O { get; set; } = string.Empty;
        }
        /// <summary>
        /// One stored certificate entry. checkAndUnregCert compares derEncode by exact string
        /// equality with the Base64 of a store certificate's DER bytes, so derEncode must hold
        /// plain Base64 with no PEM header or line breaks for that match to succeed.
        /// </summary>
        public class CertInfo
        {
            public int version { get; set; }
            public string derEncode { get; set; } = string.Empty;
            public string connectorName { get; set; } = string.Empty;
            public string pemEncode { get; set; } = string.Empty;
            public string credentialId { get; set; } = string.Empty;
            public string container { get; set; } = string.Empty;
            public string validFrom { get; set; } = string.Empty;
            public string validTo { get; set; }  = string.Empty;
            public string serialNumber { get; set; } = string.Empty;
            public IssuerDN issuer_dn { get; set; } = new IssuerDN();
            public string subjectDN { get; set; } = string.Empty;
            public int certType { get; set; } = 0;
            /// <summary>
            /// Starts at DEFAULT_CERT_TIMEOUT; because the serializer omits only type defaults,
            /// this value is written to the file unless it has been set to 0.
            /// </summary>
            public int timeout { get; set; } = DEFAULT_CERT_TIMEOUT;
        }
        /// <summary>
        /// REST endpoint and token data carried in the settings file; the string fields start empty
        /// rather than null so they are written out on save, since the serializer drops nulls and
        /// type defaults.
        /// </summary>
        public class RestInfo
        {
            public string service_url { get; set; } = string.Empty;
            public string sso_url { get; set; } = string.Empty;
            public int lifeTime { get; set; } = 0;
            public string sso_client_id { get; set; } = string.Empty;
            public string accessToken { get; set; } = string.Empty;
            public string tokenType { get; set; } = string.Empty;
            public string loginedTime { get; set; } = string.Empty;
            public string refreshToken { get; set; } = string.Empty;
            public string tokenId { get; set; } = string.Empty;
            public RestInfo()
            {
                tokenType = "Bearer";
            }
        }

        /// <summary>
        /// Constructor values differ from type defaults for enabled, requireLogin,
        /// owner_cacheEnable and timeCache, which matters on save: a true flag is written, while a
        /// false one is left out and comes back as false through the Populate rule on load.
        /// </summary>
        public class CacheInfo
        {
            public bool enabled { get; set; }
            public bool requireLogin { get; set; }
            public int timeCache { get; set; }
            /// <summary>
            /// Applies the same IgnoreAndPopulate handling as the global settings to this one
            /// property, so the constructor's value of 0 is not written to the file.
            /// </summary>
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
            public int owner_timeCache { get; set; }
            public bool owner_cacheEnable { get; set; }
            public CacheInfo()
            {
                requireLogin = true;
                enabled = true;
                timeCache = 15;
                owner_cacheEnable = true;
                owner_timeCache = 0;
            }
        }
        public class LangInfo
        {
            public int language { get; set; }
            public LangInfo()
            {
                // 1033 decimal is 0x0409, the same value as LangId.EN, so a fresh configuration
                // uses that identifier until changed.
                language = 1033;
            }
        }
        /// <summary>
        /// Proxy settings, including credentials as plain string fields; they are protected only as
        /// part of the whole file when saveConfig encrypts it. Defaults are both flags on and port
        /// 80.
        /// </summary>
        public class ProxyInfo
        {
            public bool enabled { get; set; }
            public bool auto_detect { get; set; }
            public int proxy_port { get; set; }
            public string proxy_host { get; set; } = string.Empty;
            public string proxy_userid { get; set; } = string.Empty;
            public string proxy_passwd { get; set; } = string.Empty;
            public ProxyInfo()
            {
                enabled = true;
                auto_detect = true;
                proxy_port = 80;
            }
        }
        public class OwnerInfo
        {
            public string idCardNumber { get; set; } = string.Empty;
            public string fullName { get; set; } = string.Empty;
        }
        /// <summary>
        /// Root object of the settings file. Every section is created in the constructor, and
        /// because the serializer settings ignore null values when reading, a section given as JSON
        /// null keeps its constructed instance.
        /// </summary>
        public class Config
        {
            public List<CertInfo> certStorage { get; set; }
            public RestInfo restAPI { get; set; }
            public CacheInfo cache { get; set; }
            public LangInfo language { get; set; }
            public ProxyInfo proxy { get; set; }
            public OwnerInfo ownerInfo { get; set; }
            public Config()
            {
                certStorage = new List<CertInfo>();
                restAPI = new RestInfo();
                cache = new CacheInfo();
                language = new LangInfo();
                proxy = new ProxyInfo();
                ownerInfo = new OwnerInfo();
            }
            /// <summary>
            /// Appends without checking for an existing entry, so adding the same certificate twice
            /// leaves two entries; nothing is persisted until saveConfig is called.
            /// </summary>
            public void addCert(CertInfo cert)
            {
                certStorage.Add(cert);
            }
        }
        /// <summary>
        /// Static operations over the certificate stores and the settings file. The only mutable
        /// static, fullSaveConfigPath, is rebuilt from the same parts by each file method before
        /// use.
        /// </summary>
        public class VCSP_Utils
        {
            /// <summary>
            /// Both names are written into certificates by regCert and matched by exact string
            /// equality in the unregister methods, so changing either one leaves certificates
            /// registered under the old name out of the deletion match.
            /// </summary>
            private const string vcspName = "TELVALIO RSSP CSP v3.0";
            private const string vkspName = "TELVALIO RSSP KSP v3.0";

            /// <summary>
            /// The settings file lives in two fixed subfolders under the all-users application data
            /// folder; saveConfig does not create them, so writing fails and returns false until
            /// the folder exists.
            /// </summary>
            private static readonly string saveFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "TelvaLio", "GoPaperlessAgent Configurations");

            private const string configName = "GoPaperlessAgent.cfg";
            /// <summary>
            /// Passed as DPAPI optional entropy to both protect and unprotect; the bytes must match
            /// exactly, so any change makes previously saved files fail to load.
            /// </summary>
            private const string salt = "<DPAPI_ENTROPY_PLACEHOLDER>";
            /// <summary>
            /// Rebuilt by saveConfig, loadConfig and deleteConfig from saveFolderPath and
            /// configName before use, so it holds the same path once any of them has run.
            /// </summary>
            private static string fullSaveConfigPath = string.Empty;
            /// <summary>
            /// IgnoreAndPopulate leaves out members equal to their type default (0, false, null)
            /// when writing and sets members missing from the JSON to that default when reading.
            /// Example: a CertInfo saved with timeout 0 has no timeout key and loads as 0, not
            /// 900000; cache.enabled false is dropped on save and comes back false, overriding the
            /// constructor's true. NullValueHandling.Ignore skips null members in both directions.
            /// </summary>
            private static JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                NullValueHandling = NullValueHandling.Ignore
            };
            /// <summary>
            /// Returns true only when every step succeeds. keyContainer is assigned before any
            /// native property is written, so it can be non-empty even when the method returns
            /// false. Any exception, including malformed Base64 or a certificate the runtime cannot
            /// parse, is logged and becomes false. Failing to open the local-machine store is only
            /// logged and still returns true.
            /// </summary>
            public static bool regCert(string B64Cert, bool localMachine, out string keyContainer)
            {
                bool ret = true;
                keyContainer = "";
                try
                {
                    // Loại bỏ tiền tố/hậu tố nếu có
                    string cleanedBase64 = B64Cert
                        .Replace("-----BEGIN ACTION_CERTIFICATE-----", "")
                        .Replace("-----END ACTION_CERTIFICATE-----", "")
                        .Replace("\r", "")
                        .Replace("\n", "")
                        .Trim();
                    // Header, footer and line-break removal leave bare Base64; a PEM label other
                    // than the one stripped above keeps its dashes, which makes FromBase64String
                    // throw and the method return false.
                    byte[] certBytes = Convert.FromBase64String(cleanedBase64);
                    X509Certificate2 cert = new X509Certificate2(certBytes);

                    // Mở User Store
                    IntPtr hUserCertStore = NativeMethods.CertOpenSystemStore(IntPtr.Zero, "MY");
                    // The current-user personal store is opened first and stays open through the
                    // property steps, which is why each later failure branch closes it before
                    // throwing.
                    if (hUserCertStore == IntPtr.Zero)
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                    // Lấy public key
                    byte[] publicKeyValue = cert.PublicKey.EncodedKeyValue.RawData;

                    // Tạo key container
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        // The container name is the 40 uppercase hex digits of the SHA-1 of the
                        // public key bytes, with a dash after bytes 3, 5, 7 and 9 (odd indices
                        // from 3 to 9). That gives an 8-4-4-4-20 digit layout: a hash starting 01
                        // 23 45 67 89 AB CD EF 01 23 becomes 01234567-89AB-CDEF-0123- followed by
                        // 20 digits. The name depends only on the key, so the same key always maps
                        // to the same container.
                        var hashValue = sha1.ComputeHash(publicKeyValue);
                        StringBuilder kcBuilder = new StringBuilder();
                        for (int i = 0; i < hashValue.Length; i++)
                        {
                            if (((i % 2) == 1) && (i > 1) && (i < 10))
                            {
                                kcBuilder.AppendFormat("{0:X2}-", hashValue[i]);
                            }
                            else
                            {
                                kcBuilder.AppendFormat("{0:X2}", hashValue[i]);
                            }
                        }
                        keyContainer = kcBuilder.ToString();
                    }

                    // Cấu hình CRYPT_KEY_PROV_INFO
                    NativeMethods.CRYPT_KEY_PROV_INFO provInfo = new NativeMethods.CRYPT_KEY_PROV_INFO
                    {
                        pwszContainerName = keyContainer,
                        pwszProvName = vcspName, // Gán tên VCSP
                        dwProvType = 1, // PROV_RSA_FULL
                        dwFlags = 0,
                        cProvParam = 0,
                        rgProvParam = IntPtr.Zero,
                        dwKeySpec = 2 // AT_SIGNATURE
                    };

                    // Only the RSA OID selects the first provider; any other key algorithm, ECC
                    // included, takes the second provider and the CNG key-spec value. Both
                    // branches set name, type and key spec, so the initializer's values above are
                    // always overwritten.
                    var keyOID = cert.PublicKey.Oid.Value ?? string.Empty;
                    // OID cho RSA cert (szOID_RSA_RSA = 1.2.840.113549.1.1.1)
                    if (keyOID == Oids.szOID_RSA_RSA)
                    {
                        provInfo.pwszProvName = vcspName;
                        provInfo.dwProvType = 1; // PROV_RSA_FULL
                        provInfo.dwKeySpec = 2; // AT_SIGNATURE
                    }
                    else
                    {
                        provInfo.pwszProvName = vkspName;
                        provInfo.dwProvType = 16; // PROV_EC_ECDSA_FULL
                        // -1 cast to uint is 0xFFFFFFFF; unchecked is needed because converting
                        // the negative constant would otherwise fail at compile time.
                        provInfo.dwKeySpec = unchecked((uint)-1); // CERT_NCRYPT_KEY_SPEC
                    }

                    // The property API takes a raw pointer, so the struct and its two strings are
                    // marshalled into unmanaged memory for the call, and the block is released
                    // right after it.
                    IntPtr pProvInfo = Marshal.AllocHGlobal(Marshal.SizeOf(provInfo));
                    Marshal.StructureToPtr(provInfo, pProvInfo, false);

                    // Gán thuộc tính CRYPT_KEY_PROV_INFO
                    bool bResult = NativeMethods.CertSetCertificateContextProperty(
                        cert.Handle,
                        NativeMethods.CERT_KEY_PROV_INFO_PROP_ID,
                        0,
                        pProvInfo);
                    Marshal.FreeHGlobal(pProvInfo);

                    // Properties set on cert.Handle change the context owned by the
                    // X509Certificate2 object, and the store add below copies the certificate
                    // together with its properties, so both properties must be set before adding.
                    // A failed set aborts before anything reaches a store.
                    if (!bResult)
                    {
                        if (hUserCertStore != IntPtr.Zero)
                        {
                            NativeMethods.CertCloseStore(hUserCertStore, 0);
                        }
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    // Gán CERT_FRIENDLY_NAME_PROP_ID = SimpleName
                    string subjectDN = cert.GetNameInfo(X509NameType.SimpleName, false);
                    // The friendly name is the certificate's simple subject name as UTF-16 with
                    // its terminating null counted in cbData, since the native side reads a
                    // null-terminated wide string. The array is pinned so its address stays valid
                    // during the call and is released right after.
                    byte[] friendlyNameBytes = Encoding.Unicode.GetBytes(subjectDN + "\0");
                    var handle = GCHandle.Alloc(friendlyNameBytes, GCHandleType.Pinned);
                    var dataBlob = new NativeMethods.CRYPT_DATA_BLOB
                    {
                        cbData = friendlyNameBytes.Length,
                        pbData = handle.AddrOfPinnedObject()
                    };
                    bResult = NativeMethods.CertSetCertificateContextProperty(
                        cert.Handle,
                        NativeMethods.CERT_FRIENDLY_NAME_PROP_ID,
                        0,
                        ref dataBlob);
                    handle.Free();

                    if (!bResult)
                    {
                        if (hUserCertStore != IntPtr.Zero)
                        {
                            NativeMethods.CertCloseStore(hUserCertStore, 0);
                        }
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // Thêm certificate vào User Store
                    IntPtr pContextStore = IntPtr.Zero;
                    // Disposition 3 replaces an existing copy of the same certificate, so
                    // registering again updates the provider binding instead of failing or adding
                    // a second copy.
                    bResult = NativeMethods.CertAddCertificateContextToStore(
                        hUserCertStore,
                        cert.Handle,
                        3, // CERT_STORE_ADD_REPLACE_EXISTING
                        out pContextStore);
                    if (!bResult)
                    {
                        if (hUserCertStore != IntPtr.Zero)
                        {
                            NativeMethods.CertCloseStore(hUserCertStore, 0);
                        }
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // The user store is closed before the optional machine step, and the same
                    // variable is then reused for the machine store handle.
                    if (hUserCertStore != IntPtr.Zero)
                    {
                        NativeMethods.CertCloseStore(hUserCertStore, 0);
                    }
                    // Nếu người dùng chọn LOCAL_MACHINE
                    if (localMachine)
                    {
                        // The provider is passed as a small integer in the pointer-sized argument,
                        // which the native API reads as a predefined provider id; the
                        // LOCAL_MACHINE flag targets the machine-wide personal store, which
                        // normally needs elevated rights to write.
                        hUserCertStore = NativeMethods.CertOpenStore(
                            NativeMethods.CERT_STORE_PROV_SYSTEM,
                            0,
                            IntPtr.Zero,
                            NativeMethods.CERT_SYSTEM_STORE_LOCAL_MACHINE,
                            "MY");
                        if (hUserCertStore == IntPtr.Zero)
                        {
                            Logger.Error("Access denied. Can not open system store as LOCAL_MACHINE");
                        }
                        else
                        {
                            // The same context, already carrying both properties, is added here,
                            // so the machine copy gets the same container and provider binding as
                            // the user copy.
                            bResult = NativeMethods.CertAddCertificateContextToStore(
                                hUserCertStore,
                                cert.Handle,
                                3, // CERT_STORE_ADD_REPLACE_EXISTING
                                out pContextStore);

                            if (!bResult)
                            {
                                if (hUserCertStore != IntPtr.Zero)
                                {
                                    NativeMethods.CertCloseStore(hUserCertStore, 0);
                                }
                                throw new Win32Exception(Marshal.GetLastWin32Error());
                            }
                            Logger.Debug("Certificate added to local machine store successfully.");
                            if (hUserCertStore != IntPtr.Zero)
                            {
                                NativeMethods.CertCloseStore(hUserCertStore, 0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception regCert: " + ex.Message);
                    ret = false;
                }
                return ret;
            }
            /// <summary>
            /// Deletes from the current-user personal store, and on request the local-machine one,
            /// every certificate whose key-provider property names either provider, leaving all
            /// others in place. Returns false on an exception, such as a failed property read;
            /// certificates deleted before that stay deleted. A machine store that cannot be opened
            /// is only logged and the result stays true.
            /// </summary>
            public static bool unregAllCert(bool localMachine)
            {
                bool ret = true;
                IntPtr hUserCertStore = IntPtr.Zero;
                IntPtr pCertContext = IntPtr.Zero;
                IntPtr pTmpCertContext = IntPtr.Zero;
                bool bSuccess = false;
                try
                {
                    hUserCertStore = NativeMethods.CertOpenSystemStore(IntPtr.Zero, "MY");
                    if (hUserCertStore == IntPtr.Zero)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    while (true)
                    {
                        // Passing the previous context lets the API release it and return the next
                        // one, so pCertContext is never freed separately; it becomes zero once the
                        // store is exhausted.
                        pCertContext = NativeMethods.CertEnumCertificatesInStore(hUserCertStore, pCertContext);
                        if (pCertContext == IntPtr.Zero)
                        {
                            break;
                        }
                        // Deletion works on a duplicate because the delete call releases the
                        // context passed to it; deleting the enumeration context itself would
                        // leave the next CertEnumCertificatesInStore call without a valid previous
                        // pointer.
                        pTmpCertContext = NativeMethods.CertDuplicateCertificateContext(pCertContext);
                        if (pTmpCertContext == IntPtr.Zero)
                        {
                            continue;
                        }
                        int keyProvInfoSize = 0;
                        // The first call with a null buffer only reports the needed size; a
                        // certificate without the property leaves the size at 0 and is skipped.
                        NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref keyProvInfoSize);
                        if (keyProvInfoSize == 0)
                        {
                            Logger.Warn("Certificate does not have CRYPT_KEY_PROV_INFO.");
                            continue;
                        }
                        IntPtr pKeyProvInfo = Marshal.AllocHGlobal(keyProvInfoSize);
                        // The second call fills a buffer of the reported size; a failure here
                        // aborts the whole method through the catch block.
                        bSuccess = NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pKeyProvInfo, ref keyProvInfoSize);
                        if (!bSuccess)
                        {
                            Marshal.FreeHGlobal(pKeyProvInfo);
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                        NativeMethods.CRYPT_KEY_PROV_INFO keyProvInfo = (NativeMethods.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pKeyProvInfo, typeof(NativeMethods.CRYPT_KEY_PROV_INFO));
                        // Names are compared by exact, case-sensitive equality against the two
                        // constants regCert writes. On the delete branch the delete call itself
                        // releases the duplicate, so only the kept branch frees it explicitly.
                        if (keyProvInfo.pwszProvName == vcspName || keyProvInfo.pwszProvName == vkspName)
                        {
                            // delete chung key pair
                            if (!NativeMethods.CertDeleteCertificateFromStore(pTmpCertContext))
                            {
                                Logger.Error("Failed CertDeleteCertificateFromStore, code: " + Marshal.GetLastWin32Error().ToString());
                            }
                        }
                        else
                        {
                            if (pTmpCertContext != IntPtr.Zero)
                            {
                                NativeMethods.CertFreeCertificateContext(pTmpCertContext);
                            }
                        }
                        Marshal.FreeHGlobal(pKeyProvInfo);
                    }

                    // Resetting the handle to zero lets the final close and the catch block tell
                    // whether a store is still open, so the user store is not closed twice.
                    NativeMethods.CertCloseStore(hUserCertStore, 0);
                    hUserCertStore = IntPtr.Zero;

                    // Nếu người dùng chọn LOCAL_MACHINE
                    if (localMachine)
                    {
                        // pCertContext is already zero from the end of the user-store loop, so
                        // this enumeration starts at the first certificate of the machine store.
                        hUserCertStore = NativeMethods.CertOpenStore(
                            NativeMethods.CERT_STORE_PROV_SYSTEM,
                            0,
                            IntPtr.Zero,
                            NativeMethods.CERT_SYSTEM_STORE_LOCAL_MACHINE,
                            "MY");
                        if (hUserCertStore == IntPtr.Zero)
                        {
                            Logger.Error("Access denied. Can not open system store as LOCAL_MACHINE");
                        }
                        else
                        {
                            while (true)
                            {
                                pCertContext = NativeMethods.CertEnumCertificatesInStore(hUserCertStore, pCertContext);
                                if (pCertContext == IntPtr.Zero)
                                {
                                    break;
                                }
                                pTmpCertContext = NativeMethods.CertDuplicateCertificateContext(pCertContext);
                                if (pTmpCertContext == IntPtr.Zero)
                                {
                                    continue;
                                }
                                int keyProvInfoSize = 0;
                                NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref keyProvInfoSize);
                                if (keyProvInfoSize == 0)
                                {
                                    Logger.Warn("Certificate does not have CRYPT_KEY_PROV_INFO.");
                                    continue;
                                }
                                IntPtr pKeyProvInfo = Marshal.AllocHGlobal(keyProvInfoSize);
                                bSuccess = NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pKeyProvInfo, ref keyProvInfoSize);
                                if (!bSuccess)
                                {
                                    Marshal.FreeHGlobal(pKeyProvInfo);
                                    throw new Win32Exception(Marshal.GetLastWin32Error());
                                }
                                NativeMethods.CRYPT_KEY_PROV_INFO keyProvInfo = (NativeMethods.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pKeyProvInfo, typeof(NativeMethods.CRYPT_KEY_PROV_INFO));
                                if (keyProvInfo.pwszProvName == vcspName || keyProvInfo.pwszProvName == vkspName)
                                {
                                    // delete chung key pair
                                    if (!NativeMethods.CertDeleteCertificateFromStore(pTmpCertContext))
                                    {
                                        Logger.Error("Failed CertDeleteCertificateFromStore, code: " + Marshal.GetLastWin32Error().ToString());
                                    }
                                }
                                else
                                {
                                    if (pTmpCertContext != IntPtr.Zero)
                                    {
                                        NativeMethods.CertFreeCertificateContext(pTmpCertContext);
                                    }
                                }
                                Marshal.FreeHGlobal(pKeyProvInfo);
                            }
                        }
                    }
                    // At this point only the machine store can still be open.
                    if (hUserCertStore != IntPtr.Zero)
                    {
                        NativeMethods.CertCloseStore(hUserCertStore, 0);
                    }
                }
                catch (Exception ex)
                {
                    if (hUserCertStore != IntPtr.Zero)
                    {
                        NativeMethods.CertCloseStore(hUserCertStore, 0);
                    }
                    Logger.Error("Exception unregCert: " + ex.Message);
                    ret = false;
                }
                return ret;
            }
            /// <summary>
            /// Like unregAllCert, but in the current-user store a provider-bound certificate is
            /// kept when its DER bytes, as Base64, equal the derEncode of some entry in
            /// cfg.certStorage, and deleted otherwise; with an empty certStorage every
            /// provider-bound user certificate is removed. The local-machine pass matches by
            /// provider name as unregAllCert does. A null cfg throws once a provider-bound
            /// certificate is found, and the catch turns that into false.
            /// </summary>
            public static bool checkAndUnregCert(Config cfg, bool localMachine)
            {
                bool ret = true;
                IntPtr hUserCertStore = IntPtr.Zero;
                IntPtr pCertContext = IntPtr.Zero;
                IntPtr pTmpCertContext = IntPtr.Zero;
                bool bSuccess = false;
                try
                {
                    hUserCertStore = NativeMethods.CertOpenSystemStore(IntPtr.Zero, "MY");
                    if (hUserCertStore == IntPtr.Zero)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    while (true)
                    {
                        pCertContext = NativeMethods.CertEnumCertificatesInStore(hUserCertStore, pCertContext);
                        if (pCertContext == IntPtr.Zero)
                        {
                            break;
                        }
                        pTmpCertContext = NativeMethods.CertDuplicateCertificateContext(pCertContext);
                        if (pTmpCertContext == IntPtr.Zero)
                        {
                            continue;
                        }
                        int keyProvInfoSize = 0;
                        NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref keyProvInfoSize);
                        if (keyProvInfoSize == 0)
                        {
                            Logger.Warn("Certificate does not have CRYPT_KEY_PROV_INFO.");
                            continue;
                        }
                        IntPtr pKeyProvInfo = Marshal.AllocHGlobal(keyProvInfoSize);
                        bSuccess = NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pKeyProvInfo, ref keyProvInfoSize);
                        if (!bSuccess)
                        {
                            Marshal.FreeHGlobal(pKeyProvInfo);
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                        NativeMethods.CRYPT_KEY_PROV_INFO keyProvInfo = (NativeMethods.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pKeyProvInfo, typeof(NativeMethods.CRYPT_KEY_PROV_INFO));
                        if (keyProvInfo.pwszProvName == vcspName || keyProvInfo.pwszProvName == vkspName)
                        {
                            // The duplicate's native context gives a pointer and length for the
                            // encoded certificate; copying cbCertEncoded bytes from pbCertEncoded
                            // yields the DER form, which is then Base64 encoded without line
                            // breaks for comparison.
                            NativeMethods.CERT_CONTEXT context = (NativeMethods.CERT_CONTEXT)Marshal.PtrToStructure(pTmpCertContext, typeof(NativeMethods.CERT_CONTEXT));
                            byte[] derEncode = new byte[context.cbCertEncoded];
                            Marshal.Copy(context.pbCertEncoded, derEncode, 0, derEncode.Length);
                            string cert = Convert.ToBase64String(derEncode);
                            bool flag = false;
                            // Linear scan with exact string comparison; one match is enough to
                            // keep the certificate.
                            foreach (var c in cfg.certStorage)
                            {
                                if(c.derEncode == cert)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                // delete chung key pair
                                if (!NativeMethods.CertDeleteCertificateFromStore(pTmpCertContext))
                                {
                                    Logger.Error("Failed CertDeleteCertificateFromStore, code: " + Marshal.GetLastWin32Error().ToString());
                                }
                            }
                            else
                            {
                                if (pTmpCertContext != IntPtr.Zero)
                                {
                                    NativeMethods.CertFreeCertificateContext(pTmpCertContext);
                                }
                            }
                        }
                        else
                        {
                            if (pTmpCertContext != IntPtr.Zero)
                            {
                                NativeMethods.CertFreeCertificateContext(pTmpCertContext);
                            }
                        }
                        Marshal.FreeHGlobal(pKeyProvInfo);
                    }

                    NativeMethods.CertCloseStore(hUserCertStore, 0);
                    hUserCertStore = IntPtr.Zero;

                    // Nếu người dùng chọn LOCAL_MACHINE
                    if (localMachine)
                    {
                        hUserCertStore = NativeMethods.CertOpenStore(
                            NativeMethods.CERT_STORE_PROV_SYSTEM,
                            0,
                            IntPtr.Zero,
                            NativeMethods.CERT_SYSTEM_STORE_LOCAL_MACHINE,
                            "MY");
                        if (hUserCertStore == IntPtr.Zero)
                        {
                            Logger.Error("Access denied. Can not open system store as LOCAL_MACHINE");
                        }
                        else
                        {
                            while (true)
                            {
                                pCertContext = NativeMethods.CertEnumCertificatesInStore(hUserCertStore, pCertContext);
                                if (pCertContext == IntPtr.Zero)
                                {
                                    break;
                                }
                                pTmpCertContext = NativeMethods.CertDuplicateCertificateContext(pCertContext);
                                if (pTmpCertContext == IntPtr.Zero)
                                {
                                    continue;
                                }
                                int keyProvInfoSize = 0;
                                NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref keyProvInfoSize);
                                if (keyProvInfoSize == 0)
                                {
                                    Logger.Warn("Certificate does not have CRYPT_KEY_PROV_INFO.");
                                    continue;
                                }
                                IntPtr pKeyProvInfo = Marshal.AllocHGlobal(keyProvInfoSize);
                                bSuccess = NativeMethods.CertGetCertificateContextProperty(pTmpCertContext, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pKeyProvInfo, ref keyProvInfoSize);
                                if (!bSuccess)
                                {
                                    Marshal.FreeHGlobal(pKeyProvInfo);
                                    throw new Win32Exception(Marshal.GetLastWin32Error());
                                }
                                NativeMethods.CRYPT_KEY_PROV_INFO keyProvInfo = (NativeMethods.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pKeyProvInfo, typeof(NativeMethods.CRYPT_KEY_PROV_INFO));
                                if (keyProvInfo.pwszProvName == vcspName || keyProvInfo.pwszProvName == vkspName)
                                {
                                    // delete chung key pair
                                    if (!NativeMethods.CertDeleteCertificateFromStore(pTmpCertContext))
                                    {
                                        Logger.Error("Failed CertDeleteCertificateFromStore, code: " + Marshal.GetLastWin32Error().ToString());
                                    }
                                }
                                else
                                {
                                    if (pTmpCertContext != IntPtr.Zero)
                                    {
                                        NativeMethods.CertFreeCertificateContext(pTmpCertContext);
                                    }
                                }
                                Marshal.FreeHGlobal(pKeyProvInfo);
                            }
                        }
                    }
                    if (hUserCertStore != IntPtr.Zero)
                    {
                        NativeMethods.CertCloseStore(hUserCertStore, 0);
                    }
                }
                catch (Exception ex)
                {
                    if (hUserCertStore != IntPtr.Zero)
                    {
                        NativeMethods.CertCloseStore(hUserCertStore, 0);
                    }
                    Logger.Error("Exception unregCert: " + ex.Message);
                    ret = false;
                }
                return ret;
            }
            // *** LOAD/SAVE CONFIG ***
            public static bool saveConfig(Config cfg)
            {
                // Serializes cfg with the shared settings into indented JSON, protects its UTF-8
                // bytes with DPAPI and writes the Base64 result as the whole file, replacing any
                // earlier one. Any failure, such as a missing folder, denied access or a DPAPI
                // error, is logged and returns false.
                bool ret = true;
                try
                {
                    var jsonGPA = JsonConvert.SerializeObject(cfg, Formatting.Indented, jsonSettings);
                    fullSaveConfigPath = Path.Combine(saveFolderPath, configName);
                    string encrypted = EncryptDPAPI(jsonGPA, salt);
                    File.WriteAllText(fullSaveConfigPath, encrypted);
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception saveConfig: " + ex.Message);
                    ret = false;
                }
                return ret;
            }

            public static bool loadConfig(out Config cfg)
            {
                bool ret = true;
                // cfg is set to a fresh default Config first, so callers get usable defaults
                // whenever the method returns false. Failure paths are a missing or unreadable
                // file, text that is not Base64, a blob that does not unprotect with this machine
                // and entropy, an empty plaintext, or JSON that deserializes to null.
                cfg = new Config();
                try
                {
                    // jsonSettings is a static field that is not readonly, so this check guards
                    // against it having been cleared before deserialization.
                    if (jsonSettings == null)
                    {
                        Logger.Error("JSON SETTING IS NULL");
                        return false;
                    }
                    fullSaveConfigPath = Path.Combine(saveFolderPath, configName);
                    string base64 = File.ReadAllText(fullSaveConfigPath);
                    var decryptString = DecryptDPAPI(base64, salt);
                    if (string.IsNullOrEmpty(decryptString))
                    {
                        Logger.Error("CAN'T DECRYPT CONFIG");
                        return false;
                    }
                    // Deserialization starts from a Config built by its constructor and sets the
                    // members present in the JSON, subject to the Populate rule in jsonSettings.
                    var config = JsonConvert.DeserializeObject<Config>(decryptString, jsonSettings);
                    if (config == null)
                    {
                        Logger.Debug("CONFIG DESERIALIZE FAILED");
                        return false;
                    }
                    cfg = config;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception loadConfig: " + ex.Message);
                    ret = false;
                }
                return ret;
            }

            public static void deleteConfig()
            {
                // Removes the settings file if present; unlike save and load there is no catch
                // here, so an IO or permission error reaches the caller.
                fullSaveConfigPath = Path.Combine(saveFolderPath, configName);
                if (File.Exists(fullSaveConfigPath))
                {
                    File.Delete(fullSaveConfigPath);
                }
            }

            /// <summary>
            /// Triple DES in ECB mode with PKCS7 padding over the UTF-8 bytes, returned as Base64.
            /// With useHashing the key is the 16-byte MD5 of the key string, which TripleDES
            /// accepts as a 128-bit key; without it the raw UTF-8 bytes must be 16 or 24 bytes long
            /// or setting Key throws. Every exception is swallowed and yields an empty string.
            /// </summary>
            private static string Encrypt(string toEncrypt, bool useHashing)
            {
                try
                {
                    byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
                    string securityKey = "<SECURITY_KEY_PLACEHOLDER>";
                    byte[] keyArray;
                    if (useHashing)
                    {
                        keyArray = MD5.HashData(Encoding.UTF8.GetBytes(securityKey));
                    }
                    else
                    {
                        keyArray = Encoding.UTF8.GetBytes(securityKey);
                    }

                    using (var tdesProvider = TripleDES.Create())
                    {
                        tdesProvider.Key = keyArray;
                        tdesProvider.Mode = CipherMode.ECB;
                        tdesProvider.Padding = PaddingMode.PKCS7;

                        using (var crypto = tdesProvider.CreateEncryptor())
                        {
                            byte[] resultArray = crypto.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                            return Convert.ToBase64String(resultArray);
                        }
                    }
                }
                catch
                {
                    return "";
                }
            }
            /// <summary>
            /// Inverse of Encrypt with the same key derivation, so useHashing must match the value
            /// used when encrypting. Bad Base64 or a failed padding check return an empty string
            /// rather than throwing.
            /// </summary>
            private static string Decrypt(string cipherString, bool useHashing)
            {
                try
                {
                    byte[] toEncryptArray = Convert.FromBase64String(cipherString);
                    string securityKey = "<SECURITY_KEY_PLACEHOLDER>";
                    byte[] keyArray;
                    if (useHashing)
                    {
                        keyArray = MD5.HashData(Encoding.UTF8.GetBytes(securityKey));
                    }
                    else
                    {
                        keyArray = Encoding.UTF8.GetBytes(securityKey);
                    }

                    using (var tdesProvider = TripleDES.Create())
                    {
                        tdesProvider.Key = keyArray;
                        tdesProvider.Mode = CipherMode.ECB;
                        tdesProvider.Padding = PaddingMode.PKCS7;

                        using (var cTransform = tdesProvider.CreateDecryptor())
                        {
                            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                            return Encoding.UTF8.GetString(resultArray);
                        }
                    }
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// LocalMachine scope ties the blob to this computer rather than to one user account:
            /// any process on the machine can unprotect it, but a copy of the file on another
            /// machine cannot be read. salt is passed as the optional entropy and must be supplied
            /// identically to DecryptDPAPI.
            /// </summary>
            private static string EncryptDPAPI(string plainText, string salt)
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] saltBytes = Encoding.UTF8.GetBytes(salt);

                byte[] encryptedBytes = ProtectedData.Protect(plainBytes, saltBytes, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(encryptedBytes);
            }
            /// <summary>
            /// Throws on bad Base64 or when the blob does not unprotect with this machine and
            /// entropy; loadConfig catches both and returns false.
            /// </summary>
            private static string DecryptDPAPI(string encryptedBase64, string salt)
            {
                byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);
                byte[] saltBytes = Encoding.UTF8.GetBytes(salt);

                byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, saltBytes, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
        }

        // Định nghĩa các hằng số và cấu trúc liên quan
        private class NativeMethods
        {
            // Constants
            public const int CERT_KEY_PROV_INFO_PROP_ID = 2;
            /// <summary>
            /// Property ids for the Cert*CertificateContextProperty calls: id 2 holds a
            /// CRYPT_KEY_PROV_INFO, id 11 the friendly name.
            /// </summary>
            public const int CERT_FRIENDLY_NAME_PROP_ID = 11;
            public const uint CERT_SYSTEM_STORE_CURRENT_USER = 0x00010000;
            /// <summary>
            /// Combined with the system provider and the name "MY", the local-machine flag opens
            /// the machine-wide personal store.
            /// </summary>
            public const uint CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x00020000;
            public const int CERT_STORE_PROV_SYSTEM = 10;

            // Structures
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct CRYPT_KEY_PROV_INFO
            {
                /// <summary>
                /// Managed mirror of the native key-provider record; field order and types must
                /// match it because it is copied to and from unmanaged memory with StructureToPtr
                /// and PtrToStructure, and the two strings marshal as pointers to null-terminated
                /// UTF-16.
                /// </summary>
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pwszContainerName;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string pwszProvName;
                public uint dwProvType;
                public uint dwFlags;
                public uint cProvParam;
                public IntPtr rgProvParam;
                public uint dwKeySpec;
            }
            /// <summary>
            /// Read-only view of the native certificate context used to reach pbCertEncoded and
            /// cbCertEncoded; the sequential field order must match the native layout for those
            /// offsets to be right.
            /// </summary>
            public struct CERT_CONTEXT
            {
                public uint dwCertEncodingType;    // Encoding type
                public IntPtr pbCertEncoded;       // Pointer to the encoded certificate
                public uint cbCertEncoded;         // Length of the encoded certificate
                public IntPtr pCertInfo;           // Pointer to certificate info
                public IntPtr hCertStore;          // Handle to the cert store
            }
            // DllImports
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool CertGetCertificateContextProperty(
                IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData);

            /// <summary>
            /// This overload passes pvData as a raw pointer for callers that marshal their own
            /// structure, as regCert does for CRYPT_KEY_PROV_INFO.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool CertSetCertificateContextProperty(
                IntPtr pCertContext, int dwPropId, uint dwFlags, IntPtr pvData);

            /// <summary>
            /// This overload passes the blob by reference, so the native side receives a pointer to
            /// a CRYPT_DATA_BLOB, which the friendly-name property needs.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool CertSetCertificateContextProperty(
                IntPtr pCertContext, int dwPropId, uint dwFlags, [In] ref CRYPT_DATA_BLOB pvData);

            /// <summary>
            /// Opens a current-user system store by name; every caller here passes "MY".
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern IntPtr CertOpenSystemStore(IntPtr hProv, string szSubsystemProtocol);

            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern IntPtr CertOpenStore(
                IntPtr lpszStoreProvider,
                uint dwMsgAndCertEncodingType,
                IntPtr hCryptProv,
                uint dwFlags,
                string pvPara);

            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool CertAddCertificateContextToStore(
                IntPtr hCertStore, IntPtr pCertContext, uint dwAddDisposition, out IntPtr ppStoreContext);

            /// <summary>
            /// Returns the next context after the one passed in and releases that one; returns zero
            /// at the end of the store.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern IntPtr CertEnumCertificatesInStore(
                IntPtr hCertStore,
                IntPtr pPrevCertContext);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern bool CertFreeCertificateContext(IntPtr pCertContext);
            /// <summary>
            /// Deletes the certificate from its store and releases the context passed in, even when
            /// the delete fails.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern bool CertDeleteCertificateFromStore(IntPtr pCertContext);

            /// <summary>
            /// Returns the same context with its reference count raised, so the caller owns one
            /// release of it.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern IntPtr CertDuplicateCertificateContext(IntPtr pCertContext);
            // Structures for data blob passing
            public struct CRYPT_DATA_BLOB
            {
                /// <summary>
                /// Length in bytes and a pointer to the data; for the friendly name cbData includes
                /// the two bytes of the terminating null.
                /// </summary>
                public int cbData;
                public IntPtr pbData;
            }
        }
        /// <summary>
        /// Stored as an int in CertInfo.certType, whose initial value 0 equals the first member.
        /// </summary>
        public enum CertType
        {
            VNIED = 0,
            TRUSTEDSIC = 1
        }
        /// <summary>
        /// Values are Windows locale identifiers: 0x042A is Vietnamese and 0x0409 US English.
        /// </summary>
        public enum LangId
        {
            VI = 0x042A,
            EN = 0x0409
        }
        public static class Oids
        {
            public const string szOID_RSA_RSA = "1.2.840.113549.1.1.1";  // RSA key
            public const string szOID_ECC_PUBLIC_KEY = "1.2.840.10045.2.1";  // ECC public key
        }
        /// <summary>
        /// Initial value of CertInfo.timeout; changing it affects only entries created afterwards,
        /// since saved entries with a nonzero timeout carry their own value in the file.
        /// </summary>
        public const int DEFAULT_CERT_TIMEOUT = 900000;
    }
}
