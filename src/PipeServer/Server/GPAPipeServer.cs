/*
 * Runs a named-pipe server that accepts many clients at once and exchanges length-prefixed UTF-8
 * messages with them. StartAsync starts a background accept loop. Each pass opens a server pipe
 * instance and waits for a client, stores the connection as a session in a concurrent dictionary
 * under a new Guid, and starts that client's receive loop. Each received message goes to the
 * MessageReceived handler, and replies go out through SendAsync or BroadcastAsync, which look the
 * client up in the same dictionary. RemoveClient takes sessions out when a receive loop ends or
 * StopAsync runs, and one shared cancellation token ends accepts, reads and writes.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using ValleVia.Helpers;

namespace ValleVia.PipeServer.Server;

public class GPAPipeServer : IDisposable
{
    private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPipeServer)));

    private readonly string _pipeName;
    private readonly int _maxInstances;

    /// <summary>
    /// Shared by the accept loop, every receive loop and every send; cancelling it in StopAsync
    /// ends them all, and Dispose releases it afterwards.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Live sessions keyed by the Guid assigned at connect time; send, broadcast, connection checks
    /// and removal all look clients up here.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, PipeClientSession> _clients = new();

    private Task? _listenerTask;
    private bool _started;
    private bool _disposed;

    /// <summary>
    /// Request/response handler: ClientReceiveLoopBak writes a non-empty returned string back to
    /// the same client.
    /// </summary>
    public event Func<Guid, string, Task<string>>? MessageReceivedTask;
    /// <summary>
    /// Awaited for each non-empty message in ClientReceiveLoop with the sender's Guid, so the
    /// handler can reply through SendAsync; exceptions it throws are logged and reading continues.
    /// </summary>
    public event Func<Guid, string, Task> MessageReceived;
    public event Action<Guid>? ClientConnected;
    public event Action<Guid>? ClientDisconnected;

    /// <summary>
    /// Reflects only that StartAsync has run; nothing resets it when StopAsync is called.
    /// </summary>
    public bool IsRunning => _started;

    public GPAPipeServer(string pipeName, int maxInstances = 254)
    {
        _pipeName = pipeName;
        // Passed to every pipe instance as the cap on simultaneous server instances for this pipe
        // name.
        _maxInstances = maxInstances;
    }

    public Task StartAsync()
    {
        // A repeated call only logs and returns, leaving the existing listener in place.
        if (_started)
        {
            Logger.Warn($"PIPE {_pipeName} SERVER ALREADY STARTED");
            return Task.CompletedTask;
        }

        _started = true;

        Logger.Info($"PIPE SERVER START name={_pipeName} maxInstances={_maxInstances}");

        // The accept loop runs on the thread pool, so the returned task completes immediately;
        // StopAsync awaits _listenerTask instead.
        _listenerTask = Task.Run(ListenLoop, _cts.Token);

        return Task.CompletedTask;
    }

    private async Task ListenLoop()
    {
        // Each pass opens a fresh instance for one client; once connected, that instance belongs
        // to the session and the next pass opens another.
        while (!_cts.Token.IsCancellationRequested)
        {
            try
            {
                var pipe = CreatePipeInstance();

                Logger.Debug($"PIPE {_pipeName} WAIT CLIENT");

                await pipe.WaitForConnectionAsync(_cts.Token);

                var clientId = Guid.NewGuid();

                var session = new PipeClientSession
                {
                    Id = clientId,
                    Pipe = pipe,
                    ConnectedTime = DateTime.Now
                };

                // TryAdd fails only on a Guid collision; the pipe is then closed and the loop
                // waits again.
                if (!_clients.TryAdd(clientId, session))
                {
                    pipe.Dispose();
                    continue;
                }

                Logger.Info($"PIPE CLIENT CONNECTED id={clientId} total={_clients.Count}");

                ClientConnected?.Invoke(clientId);

                // Not awaited, so the listener can accept the next client at once; the receive
                // loop removes its own session when it ends.
                _ = Task.Run(() => ClientReceiveLoop(session), _cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Raised when StopAsync cancels the token during WaitForConnectionAsync.
                break;
            }
            catch (Exception ex)
            {
                Logger.Error("PIPE ACCEPT CLIENT ERROR", ex);

                // Other accept failures are logged and retried after one second so a repeating
                // error does not spin the loop.
                await Task.Delay(1000);
            }
        }
    }

    private NamedPipeServerStream CreatePipeInstance()
    {
        return new NamedPipeServerStream(
            pipeName: _pipeName,
            direction: PipeDirection.InOut,
            maxNumberOfServerInstances: _maxInstances,
            transmissionMode: PipeTransmissionMode.Byte,
            options: PipeOptions.Asynchronous,
            inBufferSize: 4096,
            outBufferSize: 4096);
    }

    /// <summary>
    /// Returns a copied list, so connects and disconnects do not change what a caller iterates.
    /// </summary>
    public IReadOnlyCollection<Guid> GetConnectedClients()
    {
        return _clients.Keys.ToList();
    }

    public bool IsClientConnected(Guid clientId)
    {
        // A session stays registered after its pipe breaks until its receive loop removes it,
        // hence the IsConnected check.
        return _clients.TryGetValue(clientId, out var session)
               && session.Pipe.IsConnected;
    }

    private async Task ClientReceiveLoopBak(PipeClientSession session)
    {
        try
        {
            while (!_cts.Token.IsCancellationRequested
                   && session.Pipe.IsConnected)
            {
                var request = await ReadMessageAsync(session.Pipe, _cts.Token);

                if (string.IsNullOrEmpty(request))
                    continue;

                Logger.Info($"PIPE RECEIVE <<< client={session.Id} size={request.Length} data={request}");

                string? response = null;

                try
                {
                    if (MessageReceivedTask != null)
                    {
                        response = await MessageReceivedTask(session.Id, request);
                    }
                }
                catch (IOException)
                {
                    Logger.Info($"PIPE CLIENT CLOSED client={session.Id}");
                }
                catch (Exception ex)
                {
                    Logger.Error($"PIPE CLIENT ERROR client={session.Id}", ex);
                }

                if (!string.IsNullOrEmpty(response))
                {
                    await SendAsync(session.Id, response);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.Warn($"PIPE CLIENT RECEIVE ERROR client={session.Id} {ex.Message}");
        }
    }

    /// <summary>
    /// Reads one client's messages in order until cancellation, disconnection or an error; the next
    /// read starts only after the handler's task completes.
    /// </summary>
    private async Task ClientReceiveLoop(PipeClientSession session)
    {
        try
        {
            while (!_cts.Token.IsCancellationRequested
                   && session.Pipe.IsConnected)
            {
                var request = await ReadMessageAsync(session.Pipe, _cts.Token);

                // A zero or negative length prefix yields an empty string, which is skipped
                // without calling the handler.
                if (string.IsNullOrEmpty(request))
                    continue;

                Logger.Info($"PIPE RECEIVE <<< client={session.Id} " + $"size={request.Length} data={request}");

                try
                {
                    if (MessageReceived != null)
                    {
                        await MessageReceived(session.Id, request);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"PIPE MESSAGE HANDLER ERROR client={session.Id}", ex);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException ex)
        {
            // A client closing its end shows up here as ReadMessageAsync's IOException on a
            // zero-byte read.
            Logger.Warn($"PIPE CLIENT CLOSED client={session.Id} {ex.Message}");
        }
        catch (Exception ex)
        {
            Logger.Error($"PIPE CLIENT ERROR client={session.Id}", ex);
        }
        finally
        {
            // Runs however the loop ends; because RemoveClient uses TryRemove, ClientDisconnected
            // fires once even if StopAsync removed the session first.
            RemoveClient(session.Id);
        }
    }

    /// <summary>
    /// Frame: a 4-byte Int32 length in machine byte order, then that many UTF-8 bytes; on
    /// little-endian hardware, prefix 05 00 00 00 followed by "hello" gives length 5 and the string
    /// "hello".
    /// </summary>
    private async Task<string> ReadMessageAsync(NamedPipeServerStream pipe, CancellationToken token)
    {
        byte[] lengthBuffer = new byte[4];

        await ReadExactAsync(pipe, lengthBuffer, token);

        int length = BitConverter.ToInt32(lengthBuffer, 0);

        if (length <= 0)
        {
            return string.Empty;
        }

        using var message = new MemoryStream();

        // The chunk is at most 4096 bytes and each read asks for no more than what remains, so a
        // 10000-byte message takes at least three reads (4096, 4096, 1808) and never consumes the
        // next frame.
        byte[] chunk = new byte[Math.Min(length, 4096)];

        int remaining = length;

        while (remaining > 0)
        {
            var read = await pipe.ReadAsync(chunk.AsMemory(0, Math.Min(remaining, chunk.Length)), token);

            if (read == 0)
            {
                throw new IOException("Pipe disconnected");
            }

            message.Write(chunk, 0, read);

            remaining -= read;
        }

        // GetBuffer can be longer than the written data, so only message.Length bytes are decoded.
        return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
    }

    /// <summary>
    /// A single ReadAsync may return fewer bytes than requested, so this loops until the buffer is
    /// full; a zero-byte read means the other end closed.
    /// </summary>
    private async Task ReadExactAsync(Stream stream, byte[] buffer, CancellationToken token)
    {
        int offset = 0;

        while (offset < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(offset, buffer.Length - offset), token);

            if (read == 0)
            {
                throw new IOException("Pipe disconnected");
            }

            offset += read;
        }
    }

    /// <summary>
    /// Writes one frame in the format ReadMessageAsync expects; an unknown Guid throws Exception
    /// and a disconnected pipe throws IOException, both before the lock is taken.
    /// </summary>
    public async Task SendAsync(Guid clientId, string message)
    {
        if (!_clients.TryGetValue(clientId, out var session))
        {
            throw new Exception($"Client not found {clientId}");
        }

        if (!session.Pipe.IsConnected)
        {
            throw new IOException("Client disconnected");
        }

        var data = Encoding.UTF8.GetBytes(message);

        var length = BitConverter.GetBytes(data.Length);

        // The per-session lock keeps concurrent sends to one client from interleaving, which would
        // otherwise write length, length, data, data.
        await session.WriteLock.WaitAsync();

        try
        {
            Logger.Info($"PIPE SEND >>> client={clientId} size={data.Length} msg={message}");

            await session.Pipe.WriteAsync(length, _cts.Token);

            await session.Pipe.WriteAsync(data, _cts.Token);

            await session.Pipe.FlushAsync(_cts.Token);
        }
        finally
        {
            session.WriteLock.Release();
        }
    }

    /// <summary>
    /// Sends to clients one after another; a failure for one client is logged and the rest still
    /// receive the message.
    /// </summary>
    public async Task BroadcastAsync(string message)
    {
        foreach (var client in _clients.Keys)
        {
            try
            {
                await SendAsync(client, message);
            }
            catch (Exception ex)
            {
                Logger.Warn($"PIPE BROADCAST FAILED client={client} {ex.Message}");
            }
        }
    }

    private void RemoveClient(Guid clientId)
    {
        // Only the caller that actually removes the session disposes it and raises
        // ClientDisconnected; disposal errors are swallowed so the event still fires.
        if (_clients.TryRemove(clientId, out var session))
        {
            try
            {
                session.Pipe.Dispose();
                session.WriteLock.Dispose();
            }
            catch
            {
            }

            ClientDisconnected?.Invoke(clientId);
        }
    }

    public async Task StopAsync()
    {
        try
        {
            Logger.Debug($"PIPE SERVER STOP {_pipeName}");
            // Cancelling first ends the accept wait and makes pending reads and sends throw before
            // the pipes are closed.
            _cts.Cancel();

            // ConcurrentDictionary allows removal while its keys are enumerated.
            foreach (var client in _clients.Keys)
            {
                RemoveClient(client);
            }

            if (_listenerTask != null)
            {
                await _listenerTask;
            }
        }
        catch (Exception ex)
        {
            Logger.Error("PIPE STOP ERROR", ex);
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;

        // Blocks until StopAsync finishes, then releases the token source; the _disposed flag
        // makes repeat calls do nothing.
        StopAsync().GetAwaiter().GetResult();

        _cts.Dispose();
    }

    /// <summary>
    /// Per-connection state; WriteLock is a one-slot semaphore serializing writes, disposed
    /// together with the pipe in RemoveClient.
    /// </summary>
    private class PipeClientSession
    {
        public Guid Id { get; set; }
        public NamedPipeServerStream Pipe { get; set; } = default!;
        public SemaphoreSlim WriteLock { get; } = new(1, 1);
        public DateTime ConnectedTime { get; set; }
    }

    public class PipeRequestContext
    {
        public Guid ClientId { get; set; }
        public string Request { get; set; }
    }
}
