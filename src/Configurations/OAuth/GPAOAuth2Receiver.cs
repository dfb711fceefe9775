/*
 * Runs a one-shot local HTTP listener that catches an OAuth redirect. It opens the authorization
 * URL in the default browser and waits for the first request to reach the listener. It then reads
 * that request's code and state query values, answers with the page from GPAHtmlPageBuilder, and
 * returns the pair. Failures are logged and yield two empty strings.
 */
using ValleVia.Constants;
using ValleVia.Helpers;
using log4net;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ValleVia.Configurations.OAuth
{
    public class GPAOAuth2Receiver
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAOAuth2Receiver)));
        private GPAWebBrowserHelper _webBrowserHelper = GPAWebBrowserHelper.Instance;

        private readonly int? _port;
        private readonly string _redirectUri;
        private readonly string _redirectUriNum;

        public string RedirectUri => _redirectUri;
        public string RedirectUriNum => _redirectUriNum;

        public GPAOAuth2Receiver(int port = GPAOAuthConstants.URL_LOCAL_PORT_RECEIVER)
        {
            _port = port;
            _redirectUri = $"http://localhost:{_port}/";
            _redirectUriNum = $"http://127.0.0.1:{_port}/";
        }

        public async Task<(string code, string state)> GetAuthorizationCodeAsync(string authUrl)
        {
            using var listener = new HttpListener();

            try
            {
                try
                {
                    listener.Prefixes.Add(_redirectUri);
                    listener.Prefixes.Add(_redirectUriNum);
                    listener.Start();
                    var progId = _webBrowserHelper.GetDefaultBrowserProgId();
                    var browserName = _webBrowserHelper.GetDefaultBrowserName();
                    Logger.DebugFormat($"DEFAULT BROWSER " + browserName + " | PROGID " + progId);
                    _webBrowserHelper.OpenUrl(authUrl);

                    // Waits with no timeout for the first request to any path under either prefix.
                    // That single request is treated as the callback, and a missing code or state
                    // parameter comes back as null.
                    var context = await listener.GetContextAsync();
                    var request = context.Request;
                    var code = request.QueryString["code"];
                    var state = request.QueryString["state"];

                    var html = GPAHtmlPageBuilder.BuildSuccessPage();
                    // If the page came back empty, there is no <head> to patch, so an empty 200
                    // response is sent.
                    if (!html.Contains("charset"))
                        html = html.Replace("<head>", "<head><meta charset=\"utf-8\">");

                    var responseBuffer = Encoding.UTF8.GetBytes(html);

                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.ContentLength64 = responseBuffer.Length;
                    await context.Response.OutputStream.WriteAsync(responseBuffer, 0, responseBuffer.Length);
                    context.Response.Close();

                    return (code!, state!);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return (string.Empty, string.Empty);
                }
            }
            finally
            {
                // Runs after both the success and the error path. The listener stays up for half a
                // second after the response is closed, then stops, and the using declaration
                // disposes it.
                await Task.Delay(500);
                listener.Stop();
            }
        }
    }
}
