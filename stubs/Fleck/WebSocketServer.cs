// Stand-in for the Fleck websocket server, which is not served here: a TcpListener (with SslStream for
// wss), the HTTP upgrade handshake, and .NET's own WebSocket for the frames. Only the members
// GPAWebsocketServer uses.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Fleck;

public interface IWebSocketConnectionInfo
{
    Guid Id { get; }
    string Origin { get; }
    string Path { get; }
}

public interface IWebSocketConnection
{
    Action OnOpen { get; set; }
    Action OnClose { get; set; }
    Action<string> OnMessage { get; set; }
    Action<Exception> OnError { get; set; }
    IWebSocketConnectionInfo ConnectionInfo { get; }
    Task Send(string message);
}

/// <summary>Listens on a location such as "wss://127.0.0.1:4433"; each client that completes the
/// upgrade becomes an <see cref="IWebSocketConnection"/> handed to the configuration of <see cref="Start"/>.</summary>
public class WebSocketServer : IDisposable
{
    private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
    private readonly Uri _location;
    private readonly CancellationTokenSource _stop = new();
    private TcpListener? _listener;

    public WebSocketServer(string location) => _location = new Uri(location);

    /// <summary>The server certificate; required when the location's scheme is wss.</summary>
    public X509Certificate2? Certificate { get; set; }

    public void Start(Action<IWebSocketConnection> config)
    {
        var address = Dns.GetHostAddresses(_location.Host)[0];
        _listener = new TcpListener(address, _location.Port);
        _listener.Start();
        _ = AcceptAsync(config);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener?.Stop();
    }

    private async Task AcceptAsync(Action<IWebSocketConnection> config)
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener!.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception) when (_stop.IsCancellationRequested)
            {
                return;
            }
            _ = ServeAsync(client, config);
        }
    }

    private async Task ServeAsync(TcpClient client, Action<IWebSocketConnection> config)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            try
            {
                if (_location.Scheme == "wss")
                {
                    var ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(Certificate ?? throw new InvalidOperationException("wss needs a Certificate"));
                    stream = ssl;
                }
                var (path, headers) = await ReadRequestAsync(stream);
                // Only the RFC 6455 handshake is served here, and a request without
                // Sec-WebSocket-Key gets 400. Fleck also serves clients that use the older
                // draft-76 (hybi-00) handshake.
                if (!headers.TryGetValue("Sec-WebSocket-Key", out var key)
                    || !headers.TryGetValue("Upgrade", out var upgrade) || !upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase))
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n"));
                    return;
                }
                var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptGuid)));
                await stream.WriteAsync(Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
                var socket = System.Net.WebSockets.WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                var connection = new WebSocketConnection(socket, new ConnectionInfo(path, headers.GetValueOrDefault("Origin") ?? string.Empty));
                config(connection);
                await connection.RunAsync(_stop.Token);
            }
            catch (Exception)
            {
                // A client that fails TLS or sends no valid upgrade is dropped.
            }
            finally
            {
                await stream.DisposeAsync();
            }
        }
    }

    /// <summary>Reads the request line and headers up to the blank line, one byte at a time so that
    /// no frame byte after them is consumed.</summary>
    private static async Task<(string Path, Dictionary<string, string> Headers)> ReadRequestAsync(Stream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (bytes.Count < 4 || bytes[^4] != '\r' || bytes[^3] != '\n' || bytes[^2] != '\r' || bytes[^1] != '\n')
        {
            if (await stream.ReadAsync(one) == 0 || bytes.Count > 16384)
                throw new IOException("The request ended before its headers did.");
            bytes.Add(one[0]);
        }
        var lines = Encoding.ASCII.GetString(bytes.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon > 0)
                headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }
        var parts = lines[0].Split(' ');
        return (parts.Length > 1 ? parts[1] : "/", headers);
    }

    private sealed record ConnectionInfo(string Path, string Origin) : IWebSocketConnectionInfo
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    private sealed class WebSocketConnection(System.Net.WebSockets.WebSocket socket, IWebSocketConnectionInfo info) : IWebSocketConnection
    {
        private readonly SemaphoreSlim _sending = new(1, 1);

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = _ => { };
        public Action<Exception> OnError { get; set; } = _ => { };
        public IWebSocketConnectionInfo ConnectionInfo => info;

        public async Task Send(string message)
        {
            await _sending.WaitAsync();
            try
            {
                if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                    await socket.SendAsync(Encoding.UTF8.GetBytes(message), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sending.Release();
            }
        }

        public async Task RunAsync(CancellationToken stop)
        {
            OnOpen();
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, stop);
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    // Binary messages are read and then dropped here. Fleck passes them to an
                    // OnBinary handler, which this stub's connection does not have.
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                        OnMessage(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                    message.SetLength(0);
                }
            }
            catch (Exception ex) when (!stop.IsCancellationRequested)
            {
                OnError(ex);
            }
            catch (Exception)
            {
                // The server is stopping.
            }
            finally
            {
                OnClose();
            }
        }
    }
}
