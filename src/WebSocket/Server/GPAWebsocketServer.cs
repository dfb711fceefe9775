using Fleck;
using log4net;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ValleVia.Helpers;
using ValleVia.WebSocket.Handle.Gov;

namespace ValleVia.WebSocket.Server
{
    /// <summary>
    /// The websocket server that the browser plugin connects to on this computer. Each text a
    /// client sends on the plugin path goes to MessageReceived with the client's id; replies go
    /// to a client by id, to the latest client, or to all.
    /// </summary>
    public class GPAWebsocketServer
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAWebsocketServer)));

        private static readonly Lazy<GPAWebsocketServer> _instance = new(() => new GPAWebsocketServer());
        public static GPAWebsocketServer Instance => _instance.Value;

        private readonly ConcurrentDictionary<string, IWebSocketConnection> _clients = new();
        private WebSocketServer? _server;
        private string? _latestClientId;

        private GPAWebsocketServer()
        {
            WebSocketGovHandler = new GPAWebSocketGovHandler(this);
        }

        /// <summary>
        /// Handles the web portals' requests (sign, licence, abort, options) that come in here.
        /// </summary>
        public GPAWebSocketGovHandler WebSocketGovHandler { get; }

        public event Action<string, string>? MessageReceived;

        /// <summary>
        /// The latest client's connection, whose Origin tells the portal's domain.
        /// </summary>
        public IWebSocketConnectionInfo? ConnectionInfo =>
            _latestClientId != null && _clients.TryGetValue(_latestClientId, out var client) ? client.ConnectionInfo : null;

        /// <summary>
        /// Listens on this computer's loopback address; secure serves wss with the current user's
        /// localhost certificate, or with one made for localhost when the user has none.
        /// </summary>
        public void Start(int port, string path, bool secure)
        {
            Stop();
            _server = new WebSocketServer($"{(secure ? "wss" : "ws")}://127.0.0.1:{port}")
            {
                Certificate = secure ? CreateLocalhostCertificate() : null
            };
            _server.Start(socket =>
            {
                var id = socket.ConnectionInfo.Id.ToString();
                var onPath = socket.ConnectionInfo.Path.Split('?')[0] == path;
                socket.OnOpen = () =>
                {
                    if (!onPath)
                        return;
                    _clients[id] = socket;
                    _latestClientId = id;
                };
                socket.OnClose = () => _clients.TryRemove(id, out _);
                socket.OnMessage = message =>
                {
                    if (!onPath)
                        return;
                    _latestClientId = id;
                    MessageReceived?.Invoke(id, message);
                };
                socket.OnError = ex => Logger.Warn($"WEBSOCKET CLIENT {id}: {ex.Message}");
            });
            Logger.Debug($"WEBSOCKET LISTENING ON {port}{path}");
        }

        public void Stop()
        {
            _server?.Dispose();
            _server = null;
            _clients.Clear();
            _latestClientId = null;
        }

        public void SendToClient(string id, string message)
        {
            if (_clients.TryGetValue(id, out var client))
                _ = client.Send(message);
        }

        public void SendToClient(string message)
        {
            if (_latestClientId != null)
                SendToClient(_latestClientId, message);
        }

        public void SendToAll(string message)
        {
            foreach (var client in _clients.Values)
                _ = client.Send(message);
        }

        private static X509Certificate2 CreateLocalhostCertificate()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var stored = store.Certificates.Find(X509FindType.FindBySubjectName, "localhost", true).FirstOrDefault(c => c.HasPrivateKey);
                if (stored != null)
                    return stored;
            }

            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(System.Net.IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
