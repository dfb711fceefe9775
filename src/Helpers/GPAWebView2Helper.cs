/*
 * Binds a URL to WPF WebView2 controls through an attached property. Setting it creates one shared
 * browser environment on first use, with user data in a fixed folder under common application
 * data, initializes the control's core with it, and navigates unless the address is already shown
 * or was the last one requested. DeleteProfile removes that same folder. Downloads reuse the
 * control's cookies in a separate HttpClient, and theme syncing maps a merged dark theme
 * dictionary onto the profile's preferred color scheme whenever the theme changes.
 */
using ValleVia.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows;

using Application = System.Windows.Application;

namespace ValleVia.Helpers;

public static class GPAWebView2Helper
{
	#region ATTACHED PROPERTIES
	/// <summary>
	/// User data folder of the shared environment; it is created on the first handled navigation
	/// and removed by DeleteProfile.
	/// </summary>
	private static readonly string _saveFolderPath = Path.Combine(Environment.GetFolderPath(
			Environment.SpecialFolder.CommonApplicationData), $"TelvaLio", $"GoPaperlessAgent Configurations", "WebView2");

	public static readonly DependencyProperty BindableSourceProperty = DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(GPAWebView2Helper), new PropertyMetadata(null, OnBindableSourceChanged));
	/// <summary>
	/// Private record of the last URL this helper asked each control to navigate to, so a repeated
	/// request is dropped even after a redirect has changed core.Source.
	/// </summary>
	private static readonly DependencyProperty LastUrlProperty = DependencyProperty.RegisterAttached("LastUrl", typeof(string), typeof(GPAWebView2Helper), new PropertyMetadata(null));
	public static string GetBindableSource(DependencyObject obj) => (string)obj.GetValue(BindableSourceProperty);
	public static void SetBindableSource(DependencyObject obj, string value) => obj.SetValue(BindableSourceProperty, value);

	/// <summary>
	/// When true on a control, its profile's browsing data is cleared before each navigation this
	/// helper starts.
	/// </summary>
	public static readonly DependencyProperty ClearCacheOnNavigateProperty =
			DependencyProperty.RegisterAttached(
					"ClearCacheOnNavigate", typeof(bool), typeof(GPAWebView2Helper), new PropertyMetadata(false));
	public static bool GetClearCacheOnNavigate(DependencyObject obj) => (bool)obj.GetValue(ClearCacheOnNavigateProperty);
	public static void SetClearCacheOnNavigate(DependencyObject obj, bool value) => obj.SetValue(ClearCacheOnNavigateProperty, value);
	#endregion ATTACHED PROPERTIES

	/// <summary>
	/// Static, so every control initialized here shares one environment and one user data folder.
	/// </summary>
	private static CoreWebView2Environment? _environment;

	/// <summary>
	/// Targets that are not WebView2 and null or whitespace values are ignored, so clearing the
	/// bound value leaves the current page in place; any failure is swallowed because this async
	/// void handler has no caller to report to.
	/// </summary>
	private static async void OnBindableSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not WebView2 wv2) return;
		if ((e.NewValue is not string url) || string.IsNullOrWhiteSpace(url)) return;
		try
		{
			// Empty when nothing has been navigated yet, so the first non-empty URL always passes
			// the LastUrl check below.
			var lastUrl = d.GetValue(LastUrlProperty) as string ?? "";

			// Initialize
			if (_environment == null)
			{
				Directory.CreateDirectory(_saveFolderPath);
				_environment = await CoreWebView2Environment.CreateAsync(null, _saveFolderPath, null);
			}

			if (wv2.CoreWebView2 == null)
				await wv2.EnsureCoreWebView2Async(_environment);

			var core = wv2.CoreWebView2;
			// If initialization produced no core, there is nothing to navigate.
			if (core == null) return;

			var currentUrl = core.Source ?? "";
			// Skip when the view already shows the requested address, so that
			// navigating to it again does not cause a navigation loop.
			if (string.Equals(currentUrl, url, StringComparison.OrdinalIgnoreCase))
				return;

			if (string.Equals(lastUrl, url, StringComparison.OrdinalIgnoreCase))
				return;
			// Stored before the awaits below, so a change that arrives meanwhile with the same URL
			// is already skipped.
			d.SetValue(LastUrlProperty, url);

			if (GetClearCacheOnNavigate(wv2))
				await core.Profile.ClearBrowsingDataAsync();

			core.Settings.AreDevToolsEnabled = true;

			core.Navigate(url);
		}
		catch { }
	}

	// Delete WebView2 Profile
	public static void DeleteProfile()
	{
		try
		{
			if (Directory.Exists(_saveFolderPath))
				Directory.Delete(_saveFolderPath, recursive: true);
		}
		catch { }
	}

	/// <summary>
	/// Fetches url outside the browser but with the cookies the control holds for it, so pages
	/// behind a login can be downloaded. It throws if the core is not initialized, on a non-success
	/// status, or on timeout or cancellation, and it holds the whole body in memory.
	/// </summary>
	public static async Task<byte[]> DownloadBytesWithWebViewCookiesAsync(WebView2 webView, string url, int timeoutSeconds = 60, CancellationToken cancellationToken = default)
	{
		if (webView?.CoreWebView2 == null)
			throw new InvalidOperationException("WEBVIEW2 IS NOT INITIALIZED");

		var uri = new Uri(url);
		var cookies = await webView.CoreWebView2.CookieManager.GetCookiesAsync(uri.ToString());

		var handler = new HttpClientHandler
		{
			CookieContainer = new CookieContainer(),
			AutomaticDecompression = DecompressionMethods.All
		};

		foreach (var c in cookies)
		{
			var netCookie = new System.Net.Cookie(c.Name, c.Value, c.Path, c.Domain);
			// Each cookie keeps the domain and path reported by WebView2 and is added against the
			// request URI.
			handler.CookieContainer.Add(uri, netCookie);
		}

		using var httpClient = new HttpClient(handler)
		{
			Timeout = TimeSpan.FromSeconds(timeoutSeconds)
		};

		// mimics browser referer
		var referer = $"{uri.Scheme}://{uri.Host}/";
		httpClient.DefaultRequestHeaders.Referrer = new Uri(referer);

		// Returns once the headers arrive, so the status is checked before the body is read.
		using var resp = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
		resp.EnsureSuccessStatusCode();

		using var stream = await resp.Content.ReadAsStreamAsync(cancellationToken);
		using var ms = new MemoryStream();
		await stream.CopyToAsync(ms, cancellationToken);
		return ms.ToArray();
	}

	private static void ApplyTheme(CoreWebView2 core)
	{
		if (core == null) return;

		// Dark when any merged dictionary's source path contains the dark theme file, otherwise
		// light; the setting applies to the whole profile.
		bool isDarkTheme = Application.Current.Resources.MergedDictionaries.Any(d => d.Source != null && d.Source.OriginalString.Contains("Resources/Themes/GPADarkTheme.xaml"));
		core.Profile.PreferredColorScheme = isDarkTheme ? CoreWebView2PreferredColorScheme.Dark : CoreWebView2PreferredColorScheme.Light;
	}


	/// <summary>
	/// Each call adds a handler that captures the control; it acts only once the control's core
	/// exists and only on later theme changes.
	/// </summary>
	public static void RegisterThemeSync(WebView2 wv2)
	{
		GPAThemeManagerService.ThemeChanged += () =>
		{
			if (wv2?.CoreWebView2 != null)
			{
				ApplyTheme(wv2.CoreWebView2);
			}
		};
	}
	public static void RegisterLanguageSync(WebView2 wv2)
	{
	}
}
