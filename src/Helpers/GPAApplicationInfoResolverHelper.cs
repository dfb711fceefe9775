using log4net;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;

namespace ValleVia.Helpers;

/// <summary>
/// Result returned by every Resolve overload. Setters are internal, so only the resolver fills it
/// in.
/// </summary>
public sealed class GPAApplicationInfo
{
    public string ExecutableName { get; internal set; } = string.Empty;

    public string? ExecutablePath { get; internal set; }

    public string? ApplicationName { get; internal set; } = string.Empty;

    public ImageSource? ApplicationIcon { get; internal set; }

    public bool IsApplicationFound { get; internal set; }

    /// <summary>
    /// True only for results built by CreateFallbackResult, meaning no local executable was found.
    /// </summary>
    public bool UseDefaultApplicationInfo { get; internal set; }

    public bool UseDefaultApplicationName { get; internal set; }

    public bool UseDefaultApplicationIcon { get; internal set; }
}

public class GPAApplicationInfoResolverHelper
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAApplicationInfoResolverHelper)));

    /// <summary>
    /// Shared by all callers and keyed by normalized executable name, ignoring case. It only ever
    /// holds applications that were found, so a miss is probed again on every call.
    /// </summary>
    private static readonly ConcurrentDictionary<string, GPALocalApplicationInfo> ApplicationCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the executable name itself as the fallback display name, and supplies no default icon.
    /// </summary>
    public static GPAApplicationInfo Resolve(string executableNameFromVcsp)
    {
        return Resolve(executableNameFromVcsp, executableNameFromVcsp, null);
    }

    public static GPAApplicationInfo Resolve(string executableNameFromVcsp, string defaultApplicationNameFromVcsp)
    {
        return Resolve(executableNameFromVcsp, defaultApplicationNameFromVcsp, null);
    }

    public static GPAApplicationInfo Resolve(string executableNameFromVcsp, ImageSource? defaultApplicationIcon)
    {
        return Resolve(executableNameFromVcsp, executableNameFromVcsp, defaultApplicationIcon);
    }

    /// <summary>
    /// Normalizes the name, serves the local lookup from the cache when possible, and fills any
    /// missing name or icon with the caller's defaults. The flags on the result report which values
    /// came from those defaults.
    /// </summary>
    public static GPAApplicationInfo Resolve(string executableNameFromVcsp, string defaultApplicationNameFromVcsp, ImageSource? defaultApplicationIcon)
    {
        // For example, " \"C:\\Tools\\App.EXE\" " becomes "App.EXE". "notepad" becomes empty,
        // because only names ending in .exe are accepted.
        var executableName = NormalizeExecutableName(executableNameFromVcsp);
        var fallbackName = GetFallbackApplicationName(defaultApplicationNameFromVcsp, executableNameFromVcsp, executableName);

        // An empty name skips every lookup and returns a not-found result with an empty
        // ExecutableName.
        if (string.IsNullOrWhiteSpace(executableName))
        {
            return CreateFallbackResult(string.Empty, fallbackName, defaultApplicationIcon);
        }

        // Two threads may resolve the same name at once. TryAdd keeps the first entry stored, and
        // each thread still returns the info it resolved itself.
        if (!ApplicationCache.TryGetValue(executableName, out var localApplicationInfo))
        {
            localApplicationInfo = ResolveLocalApplication(executableName);

            if (localApplicationInfo != null)
            {
                ApplicationCache.TryAdd(executableName, localApplicationInfo);
            }
        }

        if (localApplicationInfo == null)
        {
            return CreateFallbackResult(executableName, fallbackName, defaultApplicationIcon);
        }

        // A found application can still lack a readable name or icon. In that case only the
        // missing value is replaced by the default, and IsApplicationFound stays true.
        var useDefaultApplicationName = string.IsNullOrWhiteSpace(localApplicationInfo.ApplicationName);
        var useDefaultApplicationIcon = localApplicationInfo.ApplicationIcon == null;

        return new GPAApplicationInfo
        {
            ExecutableName = executableName,
            ExecutablePath = localApplicationInfo.ExecutablePath,
            ApplicationName = useDefaultApplicationName ? fallbackName : localApplicationInfo.ApplicationName,
            ApplicationIcon = useDefaultApplicationIcon ? defaultApplicationIcon : localApplicationInfo.ApplicationIcon,
            IsApplicationFound = true,
            UseDefaultApplicationInfo = false,
            UseDefaultApplicationName = useDefaultApplicationName,
            UseDefaultApplicationIcon = useDefaultApplicationIcon
        };
    }

    public static void ClearCache()
    {
        ApplicationCache.Clear();
    }

    /// <summary>
    /// Normalizes the name the same way Resolve does, so the key matches. A name without .exe
    /// normalizes to empty and removes nothing.
    /// </summary>
    public static void RemoveCache(string executableName)
    {
        var normalizedExecutableName = NormalizeExecutableName(executableName);

        if (!string.IsNullOrWhiteSpace(normalizedExecutableName))
        {
            ApplicationCache.TryRemove(normalizedExecutableName, out _);
        }
    }

    /// <summary>
    /// Tries the sources in a fixed order and stops at the first candidate. Returning null makes
    /// Resolve produce a fallback result.
    /// </summary>
    private static GPALocalApplicationInfo? ResolveLocalApplication(string executableName)
    {
        var executableCandidate = FindInAppPaths(executableName);
        executableCandidate ??= FindInRegisteredApplications(executableName);
        executableCandidate ??= FindInUninstallRegistry(executableName);
        executableCandidate ??= FindInEnvironmentPath(executableName);

        if (executableCandidate == null || string.IsNullOrWhiteSpace(executableCandidate.ExecutablePath) || !File.Exists(executableCandidate.ExecutablePath))
        {
            return null;
        }

        return new GPALocalApplicationInfo
        {
            ExecutablePath = executableCandidate.ExecutablePath,
            ApplicationName = ResolveApplicationName(executableCandidate.ExecutablePath, executableCandidate.RegistryApplicationName),
            ApplicationIcon = ExtractApplicationIcon(executableCandidate.ExecutablePath)
        };
    }

    /// <summary>
    /// Checks the current user before the local machine, and the 64-bit view before the 32-bit one.
    /// The first match wins.
    /// </summary>
    private static GPAExecutableCandidate? FindInAppPaths(string executableName)
    {
        var hives = new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine };
        var views = new[] { RegistryView.Registry64, RegistryView.Registry32 };

        foreach (var hive in hives)
        {
            foreach (var view in views)
            {
                var candidate = FindInAppPaths(hive, view, executableName);

                if (candidate != null)
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    private static GPAExecutableCandidate? FindInAppPaths(RegistryHive hive, RegistryView view, string executableName)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            // The executable name becomes part of the App Paths key path. The key's default value
            // holds the executable path.
            using var appKey = baseKey.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{executableName}");

            if (appKey == null)
            {
                return null;
            }

            // GetValue(null) reads the default value. Convert.ToString turns a missing value into
            // an empty string, which NormalizeExecutablePath maps to null.
            var executablePath = NormalizeExecutablePath(Convert.ToString(appKey.GetValue(null)));

            // The path must exist and its file name must equal the requested name, ignoring case.
            // Otherwise this view yields nothing.
            if (!IsExpectedExecutable(executablePath, executableName))
            {
                return null;
            }

            return new GPAExecutableCandidate
            {
                ExecutablePath = executablePath ?? string.Empty
            };
        }
        catch
        {
            // Any registry or path error counts as not found, so the caller moves on to the next
            // view or source.
            return null;
        }
    }

    private static GPAExecutableCandidate? FindInRegisteredApplications(string executableName)
    {
        var views = new[] { RegistryView.Registry64, RegistryView.Registry32 };

        foreach (var view in views)
        {
            var candidate = FindInRegisteredApplications(view, executableName);

            if (candidate != null)
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Looks under the classes root at Applications\&lt;name&gt;. The display name comes from that
    /// key, and the path comes from its shell\open\command default value.
    /// </summary>
    private static GPAExecutableCandidate? FindInRegisteredApplications(RegistryView view, string executableName)
    {
        try
        {
            using var classesKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
            using var appKey = classesKey.OpenSubKey($@"Applications\{executableName}");

            if (appKey == null)
            {
                return null;
            }

            // The registry name is read first but is returned only if the command yields a
            // matching executable.
            var registryApplicationName = ReadRegisteredApplicationName(appKey);
            using var commandKey = appKey.OpenSubKey(@"shell\open\command");

            if (commandKey == null)
            {
                return null;
            }

            var command = Convert.ToString(commandKey.GetValue(null));
            var executablePath = ExtractExecutablePathFromCommand(command);

            if (!IsExpectedExecutable(executablePath, executableName))
            {
                return null;
            }

            return new GPAExecutableCandidate
            {
                ExecutablePath = executablePath ?? string.Empty,
                RegistryApplicationName = registryApplicationName
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Prefers FriendlyAppName over ApplicationName. A value rejected by IsUsableApplicationName
    /// falls through to the next, and then to null.
    /// </summary>
    private static string? ReadRegisteredApplicationName(RegistryKey applicationKey)
    {
        var friendlyAppName = Convert.ToString(applicationKey.GetValue("FriendlyAppName"));

        if (IsUsableApplicationName(friendlyAppName))
        {
            return friendlyAppName!.Trim();
        }

        var applicationName = Convert.ToString(applicationKey.GetValue("ApplicationName"));

        if (IsUsableApplicationName(applicationName))
        {
            return applicationName!.Trim();
        }

        return null;
    }

    private static GPAExecutableCandidate? FindInUninstallRegistry(string executableName)
    {
        var hives = new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine };
        var views = new[] { RegistryView.Registry64, RegistryView.Registry32 };

        foreach (var hive in hives)
        {
            foreach (var view in views)
            {
                var candidate = FindInUninstallRegistry(hive, view, executableName);

                if (candidate != null)
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Scans every Uninstall subkey and returns the first match. For each entry it first tries the
    /// DisplayIcon path, then InstallLocation joined with the requested name. In both cases
    /// DisplayName becomes the registry name.
    /// </summary>
    private static GPAExecutableCandidate? FindInUninstallRegistry(RegistryHive hive, RegistryView view, string executableName)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

            if (uninstallKey == null)
            {
                return null;
            }

            foreach (var subKeyName in uninstallKey.GetSubKeyNames())
            {
                using var appKey = uninstallKey.OpenSubKey(subKeyName);

                if (appKey == null)
                {
                    continue;
                }

                var displayName = Convert.ToString(appKey.GetValue("DisplayName"));
                var displayIcon = Convert.ToString(appKey.GetValue("DisplayIcon"));
                // DisplayIcon often carries an icon index after the path. The helper cuts the text
                // after ".exe" to leave only the path.
                var possibleExecutablePath = ExtractExecutablePathFromIconValue(displayIcon);

                if (IsExpectedExecutable(possibleExecutablePath, executableName))
                {
                    return new GPAExecutableCandidate
                    {
                        ExecutablePath = possibleExecutablePath ?? string.Empty,
                        RegistryApplicationName = displayName
                    };
                }

                // InstallLocation must expand to an existing directory. Only the top of that
                // folder is checked, not its subfolders.
                var installLocation = NormalizeDirectoryPath(Convert.ToString(appKey.GetValue("InstallLocation")));

                if (string.IsNullOrWhiteSpace(installLocation))
                {
                    continue;
                }

                string combinedPath;

                try
                {
                    combinedPath = Path.Combine(installLocation, executableName);
                }
                catch
                {
                    // Path.Combine can throw on malformed text. Such an entry is skipped instead
                    // of ending the scan.
                    continue;
                }

                if (!IsExpectedExecutable(combinedPath, executableName))
                {
                    continue;
                }

                return new GPAExecutableCandidate
                {
                    ExecutablePath = combinedPath,
                    RegistryApplicationName = displayName
                };
            }
        }
        catch
        {
            // An error outside the per-entry try, such as opening the base key, ends the search
            // for this hive and view.
            return null;
        }

        return null;
    }

    /// <summary>
    /// Walks the PATH directories in order and skips empty or missing ones. It matches only the
    /// exact requested file name.
    /// </summary>
    private static GPAExecutableCandidate? FindInEnvironmentPath(string executableName)
    {
        try
        {
            var pathValue = Environment.GetEnvironmentVariable("PATH");

            if (string.IsNullOrWhiteSpace(pathValue))
            {
                return null;
            }

            foreach (var directory in pathValue.Split(Path.PathSeparator, StringSplitOptions.None))
            {
                var normalizedDirectory = NormalizeDirectoryPath(directory);

                if (string.IsNullOrWhiteSpace(normalizedDirectory))
                {
                    continue;
                }

                string combinedPath;

                try
                {
                    combinedPath = Path.Combine(normalizedDirectory, executableName);
                }
                catch
                {
                    continue;
                }

                if (!IsExpectedExecutable(combinedPath, executableName))
                {
                    continue;
                }

                return new GPAExecutableCandidate
                {
                    ExecutablePath = combinedPath
                };
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// The name comes from FileDescription, then ProductName, then the registry text, and otherwise
    /// null. A failure reading version info falls through to the registry text.
    /// </summary>
    private static string? ResolveApplicationName(string executablePath, string? registryApplicationName)
    {
        try
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(executablePath);

            if (!string.IsNullOrWhiteSpace(versionInfo.FileDescription))
            {
                return versionInfo.FileDescription.Trim();
            }

            if (!string.IsNullOrWhiteSpace(versionInfo.ProductName))
            {
                return versionInfo.ProductName.Trim();
            }
        }
        catch
        {
        }

        if (IsUsableApplicationName(registryApplicationName))
        {
            return registryApplicationName!.Trim();
        }

        return null;
    }

    /// <summary>
    /// Takes the file's associated icon and converts it to a WPF bitmap. Any failure gives null, so
    /// Resolve uses the default icon.
    /// </summary>
    private static ImageSource? ExtractApplicationIcon(string executablePath)
    {
        try
        {
            using var icon = Icon.ExtractAssociatedIcon(executablePath);

            if (icon == null)
            {
                return null;
            }

            var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            // Freezing makes the bitmap read-only and usable from any thread, which matters
            // because cached entries are shared by all callers.
            bitmapSource.Freeze();

            return bitmapSource;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the bare file name only when it ends in .exe and has no invalid file-name
    /// characters; otherwise it returns empty. This value is both the cache key and the name every
    /// probe must match.
    /// </summary>
    private static string NormalizeExecutableName(string executableName)
    {
        if (string.IsNullOrWhiteSpace(executableName))
        {
            return string.Empty;
        }

        try
        {
            var normalized = executableName.Trim().Trim('"');
            normalized = Path.GetFileName(normalized);

            if (string.IsNullOrWhiteSpace(normalized))
            {
                return string.Empty;
            }

            if (!normalized.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            if (normalized.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return string.Empty;
            }

            return normalized;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Expands environment variables, strips spaces and surrounding quotes, and requires an
    /// existing file. It returns the full path, or null.
    /// </summary>
    private static string? NormalizeExecutablePath(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        try
        {
            var normalized = Environment.ExpandEnvironmentVariables(value.Trim()).Trim().Trim('"');

            if (!File.Exists(normalized))
            {
                return null;
            }

            return Path.GetFullPath(normalized);
        }
        catch
        {
            return null;
        }
    }

    private static string? NormalizeDirectoryPath(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        try
        {
            var normalized = Environment.ExpandEnvironmentVariables(value.Trim()).Trim().Trim('"');

            if (!Directory.Exists(normalized))
            {
                return null;
            }

            return Path.GetFullPath(normalized);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Quoted commands take the text inside the first pair of quotes, e.g. "\"C:\\A B\\app.exe\"
    /// \"%1\"" gives C:\A B\app.exe. Unquoted commands are cut just after the first ".exe", e.g.
    /// "C:\\Tools\\app.exe /x" gives C:\Tools\app.exe.
    /// </summary>
    private static string? ExtractExecutablePathFromCommand(string? command)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            return null;
        }

        try
        {
            var normalized = Environment.ExpandEnvironmentVariables(command.Trim());

            if (normalized.StartsWith("\"", StringComparison.Ordinal))
            {
                var closingQuoteIndex = normalized.IndexOf('"', 1);

                // -1 means there is no closing quote and 1 means the quotes are empty. Both yield
                // null.
                if (closingQuoteIndex <= 1)
                {
                    return null;
                }

                return NormalizeExecutablePath(normalized.Substring(1, closingQuoteIndex - 1));
            }

            var exeIndex = normalized.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);

            if (exeIndex < 0)
            {
                return null;
            }

            return NormalizeExecutablePath(normalized.Substring(0, exeIndex + 4));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// For example, "\"C:\\App\\app.exe\",0" is cut to "\"C:\\App\\app.exe", stripped to
    /// C:\App\app.exe, and then checked for existence.
    /// </summary>
    private static string? ExtractExecutablePathFromIconValue(string? displayIcon)
    {
        if (string.IsNullOrWhiteSpace(displayIcon))
        {
            return null;
        }

        try
        {
            var normalized = Environment.ExpandEnvironmentVariables(displayIcon.Trim());
            var exeIndex = normalized.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);

            if (exeIndex < 0)
            {
                return null;
            }

            normalized = normalized.Substring(0, exeIndex + 4).Trim().Trim('"');

            return NormalizeExecutablePath(normalized);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// True only when the file exists and its name equals the expected name, ignoring case.
    /// </summary>
    private static bool IsExpectedExecutable(string? executablePath, string expectedExecutableName)
    {
        if (string.IsNullOrWhiteSpace(executablePath) || string.IsNullOrWhiteSpace(expectedExecutableName))
        {
            return false;
        }

        try
        {
            if (!File.Exists(executablePath))
            {
                return false;
            }

            var fileName = Path.GetFileName(executablePath);

            return string.Equals(fileName, expectedExecutableName, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    private static bool IsUsableApplicationName(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return !value.TrimStart().StartsWith("@", StringComparison.Ordinal);
    }

    /// <summary>
    /// Order: trimmed caller default, normalized executable name, trimmed raw input, then empty.
    /// For example, a blank default with input "notepad" gives "notepad", since normalization
    /// returned empty.
    /// </summary>
    private static string GetFallbackApplicationName(string defaultApplicationNameFromVcsp, string executableNameFromVcsp, string normalizedExecutableName)
    {
        if (!string.IsNullOrWhiteSpace(defaultApplicationNameFromVcsp))
        {
            return defaultApplicationNameFromVcsp.Trim();
        }

        if (!string.IsNullOrWhiteSpace(normalizedExecutableName))
        {
            return normalizedExecutableName;
        }

        if (!string.IsNullOrWhiteSpace(executableNameFromVcsp))
        {
            return executableNameFromVcsp.Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// Sets every Use* flag to true and ExecutablePath to null. The caller's default icon may
    /// itself be null.
    /// </summary>
    private static GPAApplicationInfo CreateFallbackResult(string executableName, string applicationName, ImageSource? defaultApplicationIcon)
    {
        return new GPAApplicationInfo
        {
            ExecutableName = executableName,
            ExecutablePath = null,
            ApplicationName = applicationName,
            ApplicationIcon = defaultApplicationIcon,
            IsApplicationFound = false,
            UseDefaultApplicationInfo = true,
            UseDefaultApplicationName = true,
            UseDefaultApplicationIcon = true
        };
    }

    /// <summary>
    /// Path found by a probe, plus optional display text read from the registry.
    /// </summary>
    private sealed class GPAExecutableCandidate
    {
        public string ExecutablePath { get; set; } = string.Empty;

        public string? RegistryApplicationName { get; set; }
    }

    /// <summary>
    /// Cached per executable name. The name and icon may be null when the file provided neither.
    /// </summary>
    private sealed class GPALocalApplicationInfo
    {
        public string ExecutablePath { get; set; } = string.Empty;

        public string? ApplicationName { get; set; }

        public ImageSource? ApplicationIcon { get; set; }
    }
}
