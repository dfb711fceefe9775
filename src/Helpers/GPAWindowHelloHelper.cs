/*
 * Asks the user for Windows credentials in the system credential dialog and confirms them by
 * logging them on through LSA. ShowDialog takes a packed authentication buffer from
 * CredUIPromptForWindowsCredentials, hands it with the chosen package to VerifyCredentials, then
 * zeroes and frees it. VerifyCredentials opens an untrusted LSA connection and does a network
 * logon. It accepts only when the logon succeeds and the token's user SID matches the current
 * process user, and it releases its native buffers and handles in finally blocks or right after
 * use.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace ValleVia.Helpers;
public static class GPAWindowHelloHelper
{
	#region WIN32 API IMPORTS
	[DllImport("credui.dll", CharSet = CharSet.Unicode)]
	private static extern int CredUIPromptForWindowsCredentials(
		ref CREDUI_INFO pUiInfo,
		int dwAuthError,
		ref uint pulAuthPackage,
		IntPtr pvInAuthBuffer,
		uint ulInAuthBufferSize,
		out IntPtr ppvOutAuthBuffer,
		out uint pulOutAuthBufferSize,
		ref bool pfSave,
		int dwFlags);

	[DllImport("ole32.dll")]
	private static extern void CoTaskMemFree(IntPtr ptr);

	[DllImport("secur32.dll")]
	private static extern int LsaConnectUntrusted(out IntPtr lsaHandle);

	[DllImport("secur32.dll")]
	private static extern int LsaDeregisterLogonProcess(IntPtr lsaHandle);

	[DllImport("secur32.dll")]
	private static extern int LsaLogonUser(
		IntPtr lsaHandle,
		ref LSA_STRING originName,
		int logonType,
		uint authenticationPackage,
		IntPtr authenticationInformation,
		uint authenticationInformationLength,
		IntPtr localGroups,
		ref TOKEN_SOURCE sourceContext,
		out IntPtr profileBuffer,
		out uint profileBufferLength,
		out LUID logonId,
		out IntPtr token,
		out QUOTA_LIMITS quotas,
		out int subStatus);

	[DllImport("secur32.dll")]
	private static extern int LsaFreeReturnBuffer(IntPtr buffer);

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern bool CloseHandle(IntPtr handle);
	#endregion WIN32 API IMPORTS

	private const int LOGON_TYPE_NETWORK = 3;

	/// <summary>
	/// Counted ANSI string: both lengths are byte counts without a terminator, and Buffer points to
	/// unmanaged memory the caller owns.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct LSA_STRING
	{
		public ushort Length;
		public ushort MaximumLength;
		public IntPtr Buffer;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct LUID
	{
		public uint LowPart;
		public int HighPart;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct TOKEN_SOURCE
	{
		/// <summary>
		/// Marshalled as exactly eight bytes, which matches the eight ASCII characters of
		/// "GPAAgent".
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] SourceName;
		public LUID SourceIdentifier;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct QUOTA_LIMITS
	{
		public UIntPtr PagedPoolLimit;
		public UIntPtr NonPagedPoolLimit;
		public UIntPtr MinimumWorkingSetSize;
		public UIntPtr MaximumWorkingSetSize;
		public UIntPtr PagefileLimit;
		public long TimeLimit;
	}

	/// <summary>
	/// Returns false before allocating anything if the LSA connection fails; past that point the
	/// finally block releases the origin buffer and the connection.
	/// </summary>
	private static bool VerifyCredentials(uint authPkg, IntPtr authBuffer, uint authBufferSize)
	{
		if (LsaConnectUntrusted(out var lsaHandle) != 0)
			return false;

		// LSA_STRING holds a pointer, so the 16-byte origin name is copied into unmanaged memory,
		// with no terminator.
		var originBytes = Encoding.ASCII.GetBytes("GoPaperlessAgent");
		var originPtr = Marshal.AllocHGlobal(originBytes.Length);
		try
		{
			Marshal.Copy(originBytes, 0, originPtr, originBytes.Length);
			var origin = new LSA_STRING
			{
				Length = (ushort)originBytes.Length,
				MaximumLength = (ushort)originBytes.Length,
				Buffer = originPtr
			};
			var source = new TOKEN_SOURCE
			{
				SourceName = Encoding.ASCII.GetBytes("GPAAgent"),
				SourceIdentifier = new LUID()
			};

			// A network logon checks the credentials without an interactive session; the returned
			// token is only used to confirm the account is the signed-in user, then closed.
			int status = LsaLogonUser(lsaHandle, ref origin, LOGON_TYPE_NETWORK, authPkg, authBuffer, authBufferSize,
				IntPtr.Zero, ref source, out var profile, out _, out _, out var token, out _, out _);

			// Freed whenever LSA returned a buffer, whatever the status.
			if (profile != IntPtr.Zero)
				LsaFreeReturnBuffer(profile);
			bool sameUser = false;
			// The token is closed in every case, and the identity is compared only when the logon
			// succeeded.
			if (token != IntPtr.Zero)
			{
				try
				{
					if (status == 0)
					{
						using var identity = new WindowsIdentity(token);
						using var current = WindowsIdentity.GetCurrent();
						// SIDs are compared, so a correct password for a different account logs on
						// with status 0 yet is still rejected.
						sameUser = identity.User != null && identity.User.Equals(current.User);
					}
				}
				finally
				{
					CloseHandle(token);
				}
			}

			return status == 0 && sameUser;
		}
		finally
		{
			Marshal.FreeHGlobal(originPtr);
			LsaDeregisterLogonProcess(lsaHandle);
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct CREDUI_INFO
	{
		/// <summary>
		/// Set to the marshalled struct size before the call.
		/// </summary>
		public int cbSize;
		public IntPtr hwndParent;
		public string pszMessageText;
		public string pszCaptionText;
		public IntPtr hbmBanner;
	}

	/// <summary>
	/// Returns true only when the dialog returns 0 and the entered credentials belong to the
	/// current user; cancelling returns a non-zero result. With no parent window, no input buffer
	/// and no flags, the dialog starts empty and unowned.
	/// </summary>
	public static bool ShowDialog(string caption, string message)
	{
		var ui = new CREDUI_INFO
		{
			cbSize = Marshal.SizeOf(typeof(CREDUI_INFO)),
			hwndParent = IntPtr.Zero,
			pszCaptionText = caption,
			pszMessageText = message,
			hbmBanner = IntPtr.Zero
		};

		uint authPkg = 0;
		IntPtr outBuf = IntPtr.Zero;
		uint outSize;
		bool save = false;

		// authPkg receives the package the user's entry was packed for and goes unchanged to
		// LsaLogonUser.
		int res = CredUIPromptForWindowsCredentials(
			ref ui,
			0,
			ref authPkg,
			IntPtr.Zero,
			0,
			out outBuf,
			out outSize,
			ref save,
			0
		);

		bool verified = false;

		// Free memory if allocated
		if (outBuf != IntPtr.Zero)
		{
			if (res == 0)
				verified = VerifyCredentials(authPkg, outBuf, outSize);

			// Overwrites the packed credentials with zeros before the memory is freed.
			Marshal.Copy(new byte[outSize], 0, outBuf, (int)outSize);
			CoTaskMemFree(outBuf);
		}

		return (res == 0) && verified;
	}
}
