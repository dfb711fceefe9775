/*
 * Builds the HTML page shown in the browser after a login callback. It reads an HTML template
 * embedded in the assembly and fills its placeholders with localized text, the UI language code
 * and a base64 copy of an icon file. Any exception is logged and becomes an empty string.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ValleVia.Configurations.OAuth
{
    public class GPAHtmlPageBuilder
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAHtmlPageBuilder)));

        public static string BuildSuccessPage()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // This must match the template's manifest resource name exactly. If no resource
                // has this name, the stream is null, the reader constructor throws, and the catch
                // returns an empty string.
                var resourceName = "ValleVia.Configurations.OAuth.OAuth2SuccessTemplate.html";
                using Stream stream = assembly.GetManifestResourceStream(resourceName)!;
                using var reader = new StreamReader(stream, Encoding.UTF8);
                var html = reader.ReadToEnd();

                var title = GPALanguageService.Instance.GetValue("WebLoginSuccessTitle");
                var body = GPALanguageService.Instance.GetValue("WebLoginSuccessBody");

                // The icon is looked up three folders above the application's base directory, not
                // next to the executable. If it is not there, the logo is left empty.
                var basePath = Path.GetFullPath(
                    Path.Combine(AppContext.BaseDirectory, @"..\..\..")
                );
                var iconPath = Path.Combine(basePath, "Assets", "Icons", "ValroZo.ico");
                var bytes = File.Exists(iconPath) ? File.ReadAllBytes(iconPath) : Array.Empty<byte>();
                var base64 = Convert.ToBase64String(bytes);

                // Every occurrence of each placeholder is replaced, and {message} receives the
                // same title text as {title}.
                html = html.Replace("{lang}", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                           .Replace("{title}", title)
                           .Replace("{message}", title)
                           .Replace("{body}", body)
                           .Replace("{logo}", base64);

                return html;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return string.Empty;
            }
        }
    }
}
