/*
 * Reads identity details of the running program: the executable file name, the entry assembly's
 * name, and its version strings. Each getter catches exceptions, logs them, and returns an empty
 * string or "N/A" instead of throwing. RemoveNamespaceFromType builds short logger names for this
 * and other classes.
 */
using log4net;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ValleVia.Helpers;

public static class GPAAssemblyHelper
{
    private static ILog Logger = LogManager.GetLogger(RemoveNamespaceFromType(typeof(GPAAssemblyHelper)));

    /// <summary>
    /// Uses the current process's main module. An empty result is logged and returned as empty.
    /// </summary>
    public static string GetExeName()
    {
        try
        {
            var appName = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty);

            if (string.IsNullOrEmpty(appName))
            {
                Logger.Error($"CAN'T GET EXE NAME");
                return appName;
            }

            return appName;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// Uses the entry assembly's file location without its extension. When there is no entry
    /// assembly, the location is null and so is the result.
    /// </summary>
    public static string GetAppName()
    {
        try
        {
            var appLocation = Assembly.GetEntryAssembly()?.Location;
            var appName = Path.GetFileNameWithoutExtension(appLocation);

            return appName;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return string.Empty;
        }
    }

    public static string GetAppVersion()
    {
        try
        {
            var appVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

            if (string.IsNullOrEmpty(appVersion))
            {
                return "N/A";
            }

            return appVersion;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return "N/A";
        }
    }

    /// <summary>
    /// Without the suffix flag, keeps only the text before the first '-'. For example,
    /// "1.4.2-beta.3" becomes "1.4.2". A version like "1.4.2+abc" is returned whole.
    /// </summary>
    public static string GetAppInfoVersion(bool getWithSuffix = false)
    {
        try
        {
            var appInfoVersion = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            if (string.IsNullOrEmpty(appInfoVersion))
            {
                return "N/A";
            }

            if (!getWithSuffix)
            {
                if (appInfoVersion.Contains('-'))
                {
                    var splitVersion = appInfoVersion.Split('-');
                    appInfoVersion = splitVersion[0];
                }
            }

            return appInfoVersion;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return "N/A";
        }
    }

    /// <summary>
    /// For example, ValleVia.Helpers.GPAAssemblyHelper becomes GPAAssemblyHelper. Replace removes
    /// every occurrence of the namespace prefix, including any inside generic arguments.
    /// </summary>
    public static string RemoveNamespaceFromType(this Type typeIn)
    {
        return typeIn.ToString().Replace(typeIn.Namespace + ".", string.Empty);
    }
}
