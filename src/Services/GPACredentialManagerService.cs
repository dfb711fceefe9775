/*
 * Saves, reads and deletes secrets in the Windows Credential Manager as generic credentials keyed
 * by a target name, through P/Invoke calls into advapi32. String helpers convert to and from UTF-8
 * and delegate to SaveBytes and ReadBytes. Those methods copy between managed arrays and unmanaged
 * memory and free that memory in finally blocks. A single lazily created instance serves every
 * caller, and no state is kept between calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using ValleVia.Helpers;

namespace ValleVia.Services
{
    public class GPACredentialManagerService
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACredentialManagerService))); //log4net NAMESPACE.CLASS_NAME;


        // 單例實作
        private static readonly Lazy<GPACredentialManagerService> _instance =
            new Lazy<GPACredentialManagerService>(() => new GPACredentialManagerService());
        public static GPACredentialManagerService Instance => _instance.Value;

        /// <summary>
        /// Native values for the generic credential type and for local-machine persistence;
        /// ReadBytes and Delete must pass the same type SaveBytes writes with, or the target is not
        /// found.
        /// </summary>
        private const int CRED_TYPE_GENERIC = 0x1;
        private const int CRED_PERSIST_LOCAL_MACHINE = 0x2;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite(ref CREDENTIAL userCredential, uint flags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string target, int type, int reservedFlag, out nint credentialPtr);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(nint buffer);

        /// <summary>
        /// Field order and types mirror the native CREDENTIAL layout that CredWrite and CredRead
        /// use, with strings marshalled as Unicode pointers; reordering or retyping a field breaks
        /// the marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public uint Flags;
            public uint Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public nint CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public nint Attributes;
            public string TargetAlias;
            public string UserName;
        }

        private GPACredentialManagerService()
        {
            
        }

        /// <summary>
        /// 儲存字串（UTF-8 編碼）
        /// </summary>
        public void SaveString(string target, string secret)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(secret);
            SaveBytes(target, bytes);
        }

        /// <summary>
        /// 讀取字串（UTF-8 解碼）
        /// </summary>
        public string ReadString(string target)
        {
            byte[] bytes = ReadBytes(target);
            // A missing credential and a stored zero-length blob both come back as null from
            // ReadBytes, and null is passed straight through.
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 儲存 byte[]（UTF-8 無 BOM 或 Base64）
        /// </summary>
        public void SaveBytes(string target, byte[] secret)
        {
            // Every exception raised in here, including the size check and a null secret, is
            // logged and then swallowed, so the method returns normally whether or not the write
            // happened. Size example: 1,706 three-byte UTF-8 characters make 5,118 bytes and pass,
            // while 1,707 of them make 5,121 bytes and are rejected.
            try
            {
                // Windows 憑證的 CredentialBlob 有 5KB 限制，超過會拋出異常 (0x5B0)
                if (secret.Length > 5120) throw new ArgumentException("CREDENTIAL SIZE EXCEEDS WINDOWS LIMIT (~5KB)");
                CREDENTIAL cred = new CREDENTIAL
                {
                    Flags = 0,
                    Type = CRED_TYPE_GENERIC,
                    TargetName = target,
                    Comment = "GoPaperless Agent Session",
                    UserName = System.Environment.UserName,
                    CredentialBlobSize = (uint)secret.Length,
                    CredentialBlob = Marshal.AllocHGlobal(secret.Length),
                    Persist = CRED_PERSIST_LOCAL_MACHINE,
                    AttributeCount = 0,
                    Attributes = IntPtr.Zero
                };
                try
                {
                    // The blob is stored as raw bytes, exactly secret.Length of them, with no
                    // terminator added.
                    Marshal.Copy(secret, 0, cred.CredentialBlob, secret.Length);
                    Logger.Debug($"DATA LEN ===>{secret.Length}");

                    if (!CredWrite(ref cred, 0))
                    {
                        var error = Marshal.GetLastWin32Error();
                        throw new Win32Exception(Marshal.GetLastWin32Error(), $"CREDWRITE FAILED {error}");
                    }
                    Logger.Debug($"CREDWRITE SUCCESS"); 
                }
                finally
                {
                    // The unmanaged buffer is freed whether CredWrite succeeded or the failure was
                    // thrown.
                    Marshal.FreeHGlobal(cred.CredentialBlob);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 讀取 byte[]
        /// </summary>
        public byte[] ReadBytes(string target)
        {
            // When CredRead fails, for instance because no credential exists under this target,
            // null is returned and ptr is not used.
            if (!CredRead(target, CRED_TYPE_GENERIC, 0, out nint ptr))
                return null;

            try
            {
                // The copied struct holds only a pointer to the blob, so the bytes must be copied
                // out before CredFree releases the native block.
                CREDENTIAL cred = Marshal.PtrToStructure<CREDENTIAL>(ptr);
                if (cred.CredentialBlobSize == 0)
                    return null;

                byte[] bytes = new byte[cred.CredentialBlobSize];
                Marshal.Copy(cred.CredentialBlob, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                // Memory returned by CredRead is released with CredFree on every path after a
                // successful read, including the empty-blob return.
                CredFree(ptr);
            }
        }

        /// <summary>
        /// 刪除憑證
        /// </summary>
        public bool Delete(string target)
        {
            // Returns the native result directly: false when nothing was deleted, including when
            // the target does not exist; no exception is thrown.
            return CredDelete(target, CRED_TYPE_GENERIC, 0);
        }
    }
}
