/*
 * Applies one of two log4net XML configs embedded in the assembly to the given repository. An
 * informational version containing "Beta" (case-sensitive) selects the debug config, and any other
 * version selects the release config.
 */
using ValleVia.Helpers;
using log4net;
using log4net.Config;
using log4net.Repository;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ValleVia.Configurations.Log4Net
{
    public static class GPAConfigureLogging
    {
        public static void Configure(ILoggerRepository repo)
        {
            string embeddedResourceName = string.Empty;

            string? ver = GPAAssemblyHelper.GetAppInfoVersion(true);

            if (ver.Contains("Beta"))
            {
                embeddedResourceName = "ValleVia.Configurations.Log4Net.log4net-debug.config";
            }
            else
            {
                embeddedResourceName = "ValleVia.Configurations.Log4Net.log4net-release.config";
            }

            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(embeddedResourceName))
            {
                // A missing resource throws here rather than leaving the repository unconfigured.
                // The stream is read inside the using block, so it is still open.
                if (stream == null) throw new FileNotFoundException("NOT FOUND EMBEDDED LOG CONFIG: " + embeddedResourceName);
                XmlConfigurator.Configure(repo, stream);
            }
        }

    }
}
