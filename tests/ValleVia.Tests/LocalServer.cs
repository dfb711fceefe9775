using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using ValleVia.API.Connection.Normal;
using ValleVia.Configurations.Api;

// The program keeps its API client, session and settings in singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleVia.Tests;

/// <summary>
/// One HTTP listener on 127.0.0.1 for the whole test run. Before any test, every API section's base
/// URL is pointed at it (http://127.0.0.1:port/section), and the program's own files (session,
/// settings) go to a temporary folder.
/// </summary>
public static class LocalServer
{
    public record Request(string Method, string PathAndQuery, Dictionary<string, string> Headers, string Body);

    public static string BaseUrl { get; private set; } = string.Empty;

    public static List<Request> Requests { get; } = [];

    /// <summary>
    /// Answers a request with (status, body, response headers); by default 404.
    /// </summary>
    public static Func<Request, (int Status, string Body, Dictionary<string, string>? Headers)> Handler { get; set; } = _ => (404, string.Empty, null);

    public static string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "vallevia-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Start()
    {
        Directory.CreateDirectory(DataFolder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        BaseUrl = $"http://127.0.0.1:{port}";
        var listener = new HttpListener();
        listener.Prefixes.Add(BaseUrl + "/");
        listener.Start();
        _ = Task.Run(() => Serve(listener));

        var config = GPAAPIConfigurations.Instance;
        foreach (var (name, section) in new[] { ("keycloak", config.Keycloak), ("workflow", config.Workflow), ("getway", config.Getway), ("trusted-billings", config.TrustedBillings), ("tax-info", config.TaxInfo), ("trusted-sic", config.TrustedSIC) })
            section.BaseUrlLive = $"{BaseUrl}/{name}";
    }

    private static async Task Serve(HttpListener listener)
    {
        while (true)
        {
            var context = await listener.GetContextAsync();
            _ = Task.Run(() => Answer(context));
        }
    }

    private static async Task Answer(HttpListenerContext context)
    {
        try
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var request = new Request(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                context.Request.Headers.AllKeys.ToDictionary(k => k!, k => context.Request.Headers[k]!, StringComparer.OrdinalIgnoreCase),
                await reader.ReadToEndAsync());
            lock (Requests)
                Requests.Add(request);

            var (status, body, headers) = Handler(request);
            context.Response.StatusCode = status;
            foreach (var (key, value) in headers ?? [])
                context.Response.Headers[key] = value;
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
        catch (Exception)
        {
            // The client gave up on this request (a test of its time-out).
        }
    }

    /// <summary>
    /// Clears what earlier tests left: recorded requests, the handler and the connection's flags.
    /// </summary>
    public static void Reset(Func<Request, (int, string, Dictionary<string, string>?)> handler)
    {
        lock (Requests)
            Requests.Clear();
        Handler = handler;
        GPAConnectionNormal.Instance.ShowLoading = false;
        GPAConnectionNormal.Instance.ShowMsgCheckInternet = false;
        GPAConnectionNormal.Instance.IsCheckToken = true;
    }

    public static Request Single(string pathStart)
    {
        lock (Requests)
            return Assert.Single(Requests, r => r.PathAndQuery.StartsWith(pathStart));
    }

    /// <summary>
    /// An unsigned JWT whose exp is the given time, with any further claims ("\"k\":\"v\"").
    /// </summary>
    public static string Jwt(DateTimeOffset expires, string claims = "\"typ\":\"Bearer\"")
    {
        static string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{Part("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")}.{Part($"{{\"exp\":{expires.ToUnixTimeSeconds()},{claims}}}")}.c2ln";
    }
}
