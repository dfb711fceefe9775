/*
 * Exercises three local channels: a named-pipe server that serves one client at a time and
 * exchanges length-prefixed JSON frames, the one-line pipe hand-off of a deep link from a second
 * launch together with the in-process routing of a login_required link, and a secure websocket
 * server bound to one path. Each test builds its server on a fresh pipe name or on the port after
 * LocalServer's, talks to it through the framework's own client streams and stops it at the end.
 * The two frame helpers define the wire format that the pipe test depends on.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.IO.Pipes;
using System.Net.WebSockets;
using System.Text;
using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.PipeServer.Server;
using ValleVia.Services;
using ValleVia.WebSocket.Server;

namespace ValleVia.Tests;

/// <summary>
/// The servers App.OnStartup starts, each on a test pipe name or a free port.
/// </summary>
public class LocalServersTests
{
    /// <summary>
    /// Writes one frame: a 4-byte length from BitConverter, in the machine's byte order
    /// (little-endian on x86/x64), followed by the UTF-8 bytes. For example, "{}" goes out as 02 00
    /// 00 00 7B 7D. The length counts bytes, not chars, so non-ASCII text still frames correctly.
    /// The flush pushes the frame out before the test waits for a reply.
    /// </summary>
    private static async Task WriteFrameAsync(Stream pipe, string json)
    {
        var data = Encoding.UTF8.GetBytes(json);
        await pipe.WriteAsync(BitConverter.GetBytes(data.Length));
        await pipe.WriteAsync(data);
        await pipe.FlushAsync();
    }

    /// <summary>
    /// Reads a frame in the format WriteFrameAsync writes. Only the length read is bounded at 5
    /// seconds, so a server that never answers fails the test there instead of hanging.
    /// ReadExactlyAsync throws if the pipe closes before the 4 bytes or the whole body have
    /// arrived.
    /// </summary>
    private static async Task<string> ReadFrameAsync(Stream pipe)
    {
        var length = new byte[4];
        await pipe.ReadExactlyAsync(length).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
        var data = new byte[BitConverter.ToInt32(length)];
        await pipe.ReadExactlyAsync(data);
        return Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// The first client's request arrives through MessageReceived along with the server's id for
    /// that client, and SendAsync with that id answers on that pipe. A second client sent its
    /// request id under an upper-case key, and the busy frame still echoes it. That shows the busy
    /// reply finds the key without regard to case.
    /// </summary>
    [Fact]
    public async Task KeyStoragePipeHandsARequestOnAnswersItAndTurnsASecondClientAway()
    {
        // As App does before it starts the servers: the busy reply is read from the texts.
        GPALanguagesHelper.Instance.Initialize();
        var pipeName = "vallevia-test-" + Guid.NewGuid().ToString("N");
        var server = new GPASingleClientPipeServer(pipeName);
        // TrySetResult keeps only the first message. The handler stays subscribed for the rest of
        // the test, so later messages do not throw.
        var received = new TaskCompletionSource<(Guid ClientId, string Json)>();
        server.MessageReceived += (clientId, json) => { received.TrySetResult((clientId, json)); return Task.CompletedTask; };
        await server.StartAsync();

        using var first = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await first.ConnectAsync(5000);
        await WriteFrameAsync(first, "{\"RequestId\":\"r-1\",\"Operation\":\"SIGN\",\"Container\":\"KEY01\"}");
        var (clientId, json) = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Contains("\"Container\":\"KEY01\"", json);
        await server.SendAsync(clientId, "{\"RequestId\":\"r-1\",\"Success\":true}");
        Assert.Equal("{\"RequestId\":\"r-1\",\"Success\":true}", await ReadFrameAsync(first));

        using var second = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await second.ConnectAsync(5000);
        await WriteFrameAsync(second, "{\"REQUESTID\":\"r-2\"}");
        var busy = await ReadFrameAsync(second);
        Assert.Contains("\"requestId\":\"r-2\"", busy);
        Assert.Contains("\"code\":1001", busy);

        // A client that never writes does not hold the pipe: once the first leaves, the next is served.
        using var silent = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await silent.ConnectAsync(5000);
        first.Dispose();
        // The server notices the first client's disposal asynchronously, so this polls for up to 5
        // seconds. The count reaches zero while the silent client is still connected, which shows
        // that a client that has not written is not counted.
        Assert.True(SpinWait.SpinUntil(() => server.GetConnectedClients().Count == 0, 5000));
        var next = new TaskCompletionSource<string>();
        // A second subscriber is needed because the first TaskCompletionSource has already
        // completed and would ignore r-3.
        server.MessageReceived += (_, message) => { next.TrySetResult(message); return Task.CompletedTask; };
        using var third = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await third.ConnectAsync(5000);
        await WriteFrameAsync(third, "{\"RequestId\":\"r-3\"}");
        Assert.Contains("r-3", await next.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        await server.StopAsync();
    }

    /// <summary>
    /// The sender writes the URL as one newline-terminated line to the fixed pipe name GPA_PIPE.
    /// The test plays the running instance by opening that pipe itself: inbound only, one instance,
    /// current user only.
    /// </summary>
    [Fact]
    public async Task DeepLinkSentByASecondLaunchTravelsAsOneLineOnThePipe()
    {
        var url = GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"] + "?code=abc&state=s-2";
        // The running instance's listener hands the line to HandleProtocolUrl on the WPF
        // dispatcher, which does not run here; this end reads what the second launch sends.
        using var mainInstance = new NamedPipeServerStream("GPA_PIPE", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        // The wait starts before the send, so the server end is already listening when the sender
        // connects.
        var connected = mainInstance.WaitForConnectionAsync();

        // The synchronous send runs on the thread pool so that its connect and write can proceed
        // while the test awaits the server side.
        await Task.Run(() => GPADeepLinkService.SendCallbackToMainInstance(url));
        await connected;
        var line = await new StreamReader(mainInstance).ReadLineAsync();
        Assert.Equal(url, line);

        // A link that asks for sign-in goes to the sign-in screen's session-expired flow.
        var loginScreen = new object();
        object? action = null;
        // The handler keeps the payload of an ACCESS_TOKEN_RENEWAL message and hands back the
        // current value for any other type. The recipient is a plain object that is unregistered
        // straight after. The check follows the call with no wait, so HandleProtocolUrl delivers
        // the message before it returns.
        WeakReferenceMessenger.Default.Register<GPAMessageViewModelService>(loginScreen, (_, m) => action = m.MessageType == GPAMVVMEnum.MessageType.ACCESS_TOKEN_RENEWAL ? m.Payload : action);
        GPADeepLinkService.HandleProtocolUrl(GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"] + "?code=login_required");
        WeakReferenceMessenger.Default.UnregisterAll(loginScreen);
        Assert.Equal(GPAServiceEnum.DeeplinkCodeAction.LOGIN_REQUIRED, action);
    }

    /// <summary>
    /// The client connects with wss, so the server runs TLS with the last argument set. Of two
    /// clients, only the one on /plugin receives: its query string does not stop the path from
    /// matching, and both SendToClient and SendToAll reach it.
    /// </summary>
    [Fact]
    public async Task PluginWebsocketServesWssOnItsPathAndRepliesToTheLatestClient()
    {
        var port = new Uri(LocalServer.BaseUrl).Port + 1;
        GPAWebsocketServer.Instance.Start(port, "/plugin", true);
        async Task<ClientWebSocket> ConnectAsync(string path)
        {
            var client = new ClientWebSocket();
            client.Options.RemoteCertificateValidationCallback = (_, certificate, _, _) => certificate!.Subject == "CN=localhost";
            // The server records this Origin in ConnectionInfo, which the assertion below reads
            // back.
            client.Options.SetRequestHeader("Origin", "https://portal.example.vn");
            await client.ConnectAsync(new Uri($"wss://127.0.0.1:{port}{path}"), CancellationToken.None);
            return client;
        }
        static async Task<string> ReceiveAsync(ClientWebSocket client)
        {
            var buffer = new byte[4096];
            // A single receive of up to 4096 bytes, bounded at 5 seconds. A longer message would
            // come back cut at result.Count.
            var result = await client.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5));
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        using var other = await ConnectAsync("/other");
        using var plugin = await ConnectAsync("/plugin?v=2");
        // The connect calls return after the handshake, which can come before the server's own
        // bookkeeping. The pause lets both connections register before ConnectionInfo is read and
        // messages are sent.
        await Task.Delay(200);
        // The portal's requests reach the gov handler, whose replies also touch the shell's view
        // model (WPF): the replies are sent the way the handler sends them.
        Assert.Equal("https://portal.example.vn", GPAWebsocketServer.Instance.ConnectionInfo!.Origin);
        GPAWebsocketServer.Instance.SendToClient("1*cb7");
        GPAWebsocketServer.Instance.SendToAll("{\"code\":11}*sign");

        Assert.Equal("1*cb7", await ReceiveAsync(plugin));
        Assert.Equal("{\"code\":11}*sign", await ReceiveAsync(plugin));
        var pending = new byte[16];
        // Wait(300) returning false means no frame reached /other within 300 ms. The receive stays
        // pending until the client is disposed.
        Assert.False(other.ReceiveAsync(pending, CancellationToken.None).Wait(300));

        GPAWebsocketServer.Instance.Stop();
    }
}
