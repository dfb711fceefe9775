using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ValleVia.Helpers;

/// <summary>
/// Process-wide singleton; the private constructor leaves Instance as the only way to get one,
/// created on first use.
/// </summary>
public class GPAWebBrowserHelper
{
	public static GPAWebBrowserHelper Instance => _instance.Value;

	private readonly static Lazy<GPAWebBrowserHelper> _instance = new Lazy<GPAWebBrowserHelper>(() => new GPAWebBrowserHelper());

	private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAWebBrowserHelper)));


	private GPAWebBrowserHelper() { }

	/// <summary>
	/// Gets the ProgId of the system's default browser for HTTP protocol.
	/// Returns the ProgId or null.
	/// </summary>
	public string? GetDefaultBrowserProgId()
	{
		try
		{
			// Type lookup by CLSID returns null when the class is not registered, so the caller
			// gets null instead of an exception.
			var comType = Type.GetTypeFromCLSID(new Guid("591209c7-767b-42b2-9fba-44ee4615f2c7"));
			if (comType == null) return null;

			// Calls go through the COM interface declared below, whose Guid and method layout must
			// match the system interface exactly.
			var appAssoc = (IApplicationAssociationRegistration)Activator.CreateInstance(comType)!;

			// AL_EFFECTIVE asks for the association actually in force, so a user choice overrides
			// the machine default.
			appAssoc.QueryCurrentDefault(
				"http",
				ASSOCIATIONLEVEL.AL_EFFECTIVE,
				ASSOCIATIONTYPE.AT_URLPROTOCOL,
				out var associationProgId
			);

			return associationProgId;
		}
		catch (Exception ex)
		{
			// Any COM or activation failure is logged and reported as null, the same as having no
			// default browser.
			Logger.Error(ex);
			return null;
		}
	}

	/// <summary>
	/// Gets a friendly name for the system's default browser.
	/// </summary>
	public string? GetDefaultBrowserName()
	{
		// 1. Get the ProgId of the system's default browser
		string? progId = GetDefaultBrowserProgId();

		// 2. If null or empty, there is no browser name
		if (string.IsNullOrWhiteSpace(progId))
			return null;

		// 3. Map the ProgId to a browser friendly name.
		return progId switch
		{
			// Microsoft Edge
			var s when s.Contains("Edge", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("MSEdgeHTM", StringComparison.OrdinalIgnoreCase) => "Microsoft Edge",

			// Internet Explorer
			var s when s.Contains("IE.HTTP", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("InternetExplorer", StringComparison.OrdinalIgnoreCase) => "Internet Explorer",

			// Google Chrome
			var s when s.Contains("Chrome", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("ChromeHTML", StringComparison.OrdinalIgnoreCase) => "Google Chrome",

			// Mozilla Firefox
			var s when s.Contains("Firefox", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("FirefoxURL", StringComparison.OrdinalIgnoreCase) => "Mozilla Firefox",

			// Opera
			var s when s.Contains("Opera", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("OperaStable", StringComparison.OrdinalIgnoreCase) => "Opera",

			// Brave
			var s when s.Contains("Brave", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("BraveHTML", StringComparison.OrdinalIgnoreCase) => "Brave",

			// Vivaldi
			var s when s.Contains("Vivaldi", StringComparison.OrdinalIgnoreCase) => "Vivaldi",

			// Apple Safari
			var s when s.Contains("Safari", StringComparison.OrdinalIgnoreCase) => "Apple Safari",

			// Cốc Cốc
			var s when s.Contains("CocCoc", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("CocCocBrowser", StringComparison.OrdinalIgnoreCase) => "Cốc Cốc",

			// Yandex Browser
			var s when s.Contains("Yandex", StringComparison.OrdinalIgnoreCase) ||
				s.Contains("YandexBrowser", StringComparison.OrdinalIgnoreCase) => "Yandex Browser",

			// Default: simple ProgId (if unknown).
			_ => progId
		};
	}

	/// <summary>
	/// Opens a URL in default system browser.
	/// </summary>
	public void OpenUrl(string url)
	{
		// Failures are only logged; the caller is not told whether the link opened.
		try
		{
			var psInfo = new ProcessStartInfo
			{
				FileName = url,
				UseShellExecute = true
			};
			// UseShellExecute hands the URL to the shell, which opens it with the registered
			// handler; without it the string would be run as an executable path.
			Process.Start(psInfo);
		}
		catch (Exception ex)
		{
			Logger.Error(ex);
		}
	}


	/////////////////////
	/// INTERNAL ENUMS
	/////////////////////
	internal enum ASSOCIATIONLEVEL
	{
		/// <summary>
		/// Values are passed straight to the native call, so they must stay equal to the native
		/// enumeration values.
		/// </summary>
		AL_MACHINE = 0,
		AL_EFFECTIVE = 1,
		AL_USER = 2
	}
	internal enum ASSOCIATIONTYPE
	{
		AT_FILEEXTENSION = 0,
		AT_URLPROTOCOL = 1,
		AT_STARTMENUCLIENT = 2,
		AT_MIMETYPE = 3
	}

	/// <summary>
	/// Method order in this interface defines its vtable slots; only the slots up to
	/// QueryCurrentDefault may be declared, in their native order.
	/// </summary>
	[ComImport]
	[Guid("4e530b0a-e611-4c77-a3ac-9031d022281b")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IApplicationAssociationRegistration
	{
		void QueryCurrentDefault(
			[MarshalAs(UnmanagedType.LPWStr)] string pszQuery,
			ASSOCIATIONLEVEL at,
			ASSOCIATIONTYPE tt,
			[MarshalAs(UnmanagedType.LPWStr)] out string? ppszAssociation);
	}
}
