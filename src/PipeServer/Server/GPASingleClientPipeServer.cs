/*
 * Runs a named-pipe server that gives one client at a time an active session and answers a
 * concurrent second client with one busy reply before closing it. StartAsync launches ListenLoop
 * in the background. Each accepted connection either takes the one-slot _activeClientGate and goes
 * to HandleActiveClientAsync, which reads length-prefixed UTF-8 frames and raises MessageReceived
 * for each, or goes to RejectClientAsync. Replies travel separately through SendAsync, which finds
 * the session in _clients and serializes writes with its WriteLock. RemoveClientAsync takes
 * sessions out of _clients and disposes their pipes, and StopAsync cancels the shared token before
 * tearing sessions down.
 */
using ValleVia.Helpers;
using ValleVia.PipeServer.Payload.Response.Vcsp;
using log4net;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ValleVia.PipeServer.Server
{
    public class GPASingleClientPipeServer : IDisposable
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASingleClientPipeServer)));

        private readonly string _pipeName;
        /// <summary>
        /// One token is shared by the accept loop, every read and write, and the rejection path.
        /// Cancelling it in StopAsync ends all of them and makes IsRunning false.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cts = new();
        /// <summary>
        /// Holds the sessions currently registered, keyed by the Guid made at accept time.
        /// SendAsync can reach a client only while it is in here, and RemoveClientAsync takes it
        /// out before disposing its pipe.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, PipeClientSession> _clients = new();

        private System.Threading.Tasks.Task? _listenerTask;
        /// <summary>
        /// StopAsync does not reset this flag, so a later StartAsync only logs a warning and starts
        /// no new listener.
        /// </summary>
        private bool _started;
        private bool _disposed;

        public event Func<Guid, string, Task<string>>? MessageReceivedTask;

        /// <summary>
        /// Raised once per non-empty frame from the active client. The receive loop awaits it
        /// before reading the next frame, so one client's messages are handled one at a time. With
        /// several subscribers, invoking the delegate awaits only the task returned by the last
        /// one.
        /// </summary>
        public event Func<Guid, string, Task>? MessageReceived;

        /// <summary>
        /// Both connection events are invoked synchronously from the server's loops, and any
        /// exception they throw is caught and logged, so a handler cannot stop accepting or
        /// cleanup.
        /// </summary>
        public event Action<Guid>? ClientConnected;
        public event Action<Guid>? ClientDisconnected;

        /// <summary>
        /// True from StartAsync until StopAsync or Dispose cancels the token.
        /// </summary>
        public bool IsRunning => _started && !_cts.IsCancellationRequested;
        /// <summary>
        /// When set, this builds the whole reply to a rejected client from its id, the active
        /// client's id and the requestId read from its first message. When it is null,
        /// RejectClientAsync sends a built-in busy JSON instead.
        /// </summary>
        public Func<Guid, Guid?, string?, Task<string>>? ClientBusyResponseFactory { get; set; }
        /// <summary>
        /// Pulls the first root property named requestId, matched case-insensitively, without
        /// binding the JSON to a type. A string returns its value, a number its raw text, and any
        /// other kind its text form. For example, {"RequestId":42} gives "42", while blank input,
        /// malformed JSON or a missing property gives null.
        /// </summary>
        private string? TryGetRequestId(string? request)
        {
            if (string.IsNullOrWhiteSpace(request))
                return null;

            try
            {
                using JsonDocument doc = JsonDocument.Parse(request);

                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (!string.Equals(p.Name, "requestId", StringComparison.OrdinalIgnoreCase))
                        continue;

                    return p.Value.ValueKind switch
                    {
                        JsonValueKind.String => p.Value.GetString(),
                        JsonValueKind.Number => p.Value.GetRawText(),
                        _ => p.Value.ToString()
                    };
                }
            }
            catch (JsonException ex)
            {
                Logger.Warn("PIPE INVALID REQUEST JSON " + ex.Message);
            }

            return null;
        }
        public GPASingleClientPipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Returns at once while the listener keeps running in the background. Its task is stored
        /// so StopAsync can await it. Throws after Dispose, and a second call only logs a warning.
        /// </summary>
        public Task StartAsync()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GPASingleClientPipeServer));

            if (_started)
            {
                Logger.Warn($"PIPE {_pipeName} SERVER ALREADY STARTED");
                return System.Threading.Tasks.Task.CompletedTask;
            }

            _started = true;

            Logger.Info("PIPE SINGLE CLIENT SERVER START name=" + _pipeName);

            _listenerTask = ListenLoop();

            return System.Threading.Tasks.Task.CompletedTask;
        }

        #region Nhận nhiều kết nối vào nhịư có quản sộ - BAK
       

        private async Task ListenLoopBak()
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                NamedPipeServerStream? pipe = null;
                PipeClientSession? session = null;
                bool clientRegistered = false;

                try
                {
                    pipe = CreatePipeInstance();

                    Logger.Debug("PIPE " + _pipeName + " WAIT CLIENT");

                    await pipe.WaitForConnectionAsync(_cts.Token);

                    Guid clientId = Guid.NewGuid();

                    session = new PipeClientSession
                    {
                        Id = clientId,
                        Pipe = pipe,
                        ConnectedTime = DateTime.Now
                    };

                    if (!_clients.TryAdd(clientId, session))
                    {
                        Logger.Warn($"PIPE CLIENT REGISTER FAILED id={clientId}");
                        continue;
                    }

                    clientRegistered = true;

                    Logger.Info(
                        $"PIPE CLIENT CONNECTED " +
                        $"id={clientId} " +
                        $"total={_clients.Count}");

                    try
                    {
                        ClientConnected?.Invoke(clientId);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(
                            $"PIPE CLIENT CONNECTED EVENT ERROR client={clientId}",
                            ex);
                    }
                    await ClientReceiveLoop(session);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (System.Exception ex)
                {
                    if (!_cts.Token.IsCancellationRequested)
                    {
                        Logger.Error(
                            "PIPE ACCEPT/CLIENT ERROR",
                            ex);

                        try
                        {
                            await System.Threading.Tasks.Task.Delay(1000, _cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    if (clientRegistered && session != null)
                    {
                        await RemoveClientAsync(session.Id);
                    }
                    else
                    {
                        try
                        {
                            pipe?.Dispose();
                        }
                        catch
                        {
                        }
                    }

                    pipe = null;
                    session = null;
                }
            }

            Logger.Debug("PIPE " + _pipeName + " LISTENER STOPPED");
        }

        #endregion

        #region Cấu hình linh hoạt để chặn 1 -2 kết nối thứ 2 vào

        /// <summary>
        /// Each pass of the accept loop creates a pipe instance and waits for a client. It then
        /// hands the connected pipe to an active session or a rejection task, or disposes it. The
        /// loop returns straight to accepting, so a second client can connect while the first is
        /// still being served.
        /// </summary>
        private  async Task ListenLoop()
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                NamedPipeServerStream? pipe = null;

                try
                {
                    pipe = CreatePipeInstance();

                    Logger.Debug(
                        "PIPE " + _pipeName + " WAIT CLIENT");

                    // Cancelling _cts surfaces here as OperationCanceledException, which ends the
                    // loop.
                    await pipe.WaitForConnectionAsync(_cts.Token);

                    Guid clientId = Guid.NewGuid();

                    // Wait(0) takes the single gate slot without blocking. It returns true for the
                    // first client and false while HandleActiveClientAsync still holds the slot,
                    // and a newcomer that gets false is rejected rather than queued.
                    bool acceptedAsActiveClient = _activeClientGate.Wait(0);

                    if (!acceptedAsActiveClient)
                    {
                        // The rejection runs unawaited so accepting continues. pipe is set to null
                        // because RejectClientAsync now owns and disposes it, and the finally
                        // below must not dispose it too.
                        _ = RejectClientAsync(clientId, pipe);
                        pipe = null;
                        continue;
                    }

                    PipeClientSession session = new()
                    {
                        Id = clientId,
                        Pipe = pipe,
                        ConnectedTime = DateTime.Now
                    };

                    // A failed add must give the gate slot back, or no later client could become
                    // active.
                    if (!_clients.TryAdd(clientId, session))
                    {
                        _activeClientGate.Release();

                        pipe.Dispose();
                        pipe = null;
                        continue;
                    }

                    Logger.Info(
                        $"PIPE CLIENT CONNECTED " +
                        $"id={clientId} " +
                        $"total={_clients.Count}");

                    try
                    {
                        ClientConnected?.Invoke(clientId);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(
                            $"PIPE CLIENT CONNECTED EVENT ERROR " +
                            $"client={clientId}",
                            ex);
                    }
                    // The session's receive loop runs unawaited while this loop goes back to
                    // accepting. Setting pipe to null afterwards hands ownership to the session,
                    // so the finally leaves the pipe open.
                    _ = HandleActiveClientAsync(session);

                    pipe = null;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Errors other than cancellation, including a failed pipe construction, are
                    // logged and retried after 500 ms. If two instances of the name already exist,
                    // such as an active client plus an unfinished rejection, constructing a third
                    // throws IOException and lands here.
                    if (!_cts.IsCancellationRequested)
                    {
                        Logger.Error(
                            "PIPE ACCEPT CLIENT ERROR",
                            ex);

                        try
                        {
                            await Task.Delay(500, _cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Only a pipe that was created but not handed off reaches here non-null, for
                    // example one whose connection wait failed.
                    if (pipe != null)
                    {
                        try
                        {
                            pipe.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            Logger.Debug(
                "PIPE " + _pipeName + " LISTENER STOPPED");
        }
        /// <summary>
        /// Owns the active slot for one session. When the receive loop ends for any reason, the
        /// session is first removed and its pipe disposed, and only then is the gate released. This
        /// keeps the old session out of _clients by the time another client can take the slot.
        /// </summary>
        private async Task HandleActiveClientAsync(PipeClientSession session)
        {
            try
            {
                await ClientReceiveLoop(session);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    $"PIPE ACTIVE CLIENT ERROR client={session.Id}",
                    ex);
            }
            finally
            {
                await RemoveClientAsync(session.Id);

                _activeClientGate.Release();
            }
        }
        /// <summary>
        /// Bản chính xử lý reject client
        /// </summary>
        private async Task RejectClientAsync(
            Guid rejectedClientId,
            NamedPipeServerStream pipe)
        {
            // Serves a client that connected while another is active. It waits for that client's
            // first frame so the reply can echo its requestId, writes one busy reply, and disposes
            // the pipe in every outcome. A client that connects but never writes keeps this task
            // waiting until it disconnects or the server stops.
            try
            {
                // FirstOrDefault on Guid keys yields Guid.Empty, not null, when no session is
                // registered, so activeClientId always holds a value.
                Guid? activeClientId =
                    _clients.Keys.FirstOrDefault();

                // Reading with _cts lets StopAsync end the wait on a silent client, and the
                // OperationCanceledException that follows is ignored.
                string? request =
                    await ReadMessageAsync(
                        pipe,
                        _cts.Token);

                string? requestId =
                    TryGetRequestId(request);

                string response;

                if (ClientBusyResponseFactory != null)
                {
                    response =
                        await ClientBusyResponseFactory(
                            rejectedClientId,
                            activeClientId,
                            requestId);
                }
                else
                {
                    // System.Text.Json keeps the anonymous type's names as written. The reply
                    // therefore holds requestId, success false, code 1001 and the localized
                    // AppBusy text, with requestId written as null when none was found.
                    response =
                        System.Text.Json.JsonSerializer.Serialize(
                            new
                            {
                                requestId = requestId,
                                success = false,
                                code = 1001u,
                                msg = GPALanguagesHelper.Instance.Text["AppBusy"]
                            });
                }

                Logger.Warn(
                    $"PIPE CLIENT REJECTED " +
                    $"client={rejectedClientId} " +
                    $"activeClient={activeClientId}");

                await WriteMessageAsync(
                    pipe,
                    response,
                    _cts.Token);
                Logger.Info($"PIPE REJECT RESPONSE >>> " +
                            $"client={rejectedClientId} " +
                            $"data={response}");
            }
            catch (OperationCanceledException)
                when (_cts.IsCancellationRequested)
            {
            }
            catch (IOException ex)
            {
                // An IOException is logged as a warning. This includes the one ReadExactAsync or
                // ReadMessageAsync throws when the client closes before sending a full frame.
                Logger.Warn(
                    $"PIPE REJECT CLIENT CLOSED " +
                    $"client={rejectedClientId} {ex.Message}");
            }
            catch (ObjectDisposedException)
            {
                Logger.Debug(
                    $"PIPE REJECT CLIENT PIPE DISPOSED " +
                    $"client={rejectedClientId}");
            }
            catch (Exception ex)
            {
                Logger.Error(
                    $"PIPE REJECT CLIENT ERROR " +
                    $"client={rejectedClientId}",
                    ex);
            }
            finally
            {
                try
                {
                    pipe.Dispose();
                }
                catch
                {
                }
            }
        }

       



        /// <summary>
        /// Writes one frame: a 4-byte length from BitConverter in machine byte order (little-endian
        /// on x86 and x64), then the UTF-8 bytes, then a flush. For "hi" that is 02 00 00 00 68 69,
        /// the layout ReadMessageAsync expects.
        /// </summary>
        private async Task WriteMessageAsync(
    Stream stream,
    string message,
    CancellationToken token)
        {
            byte[] data =
                System.Text.Encoding.UTF8.GetBytes(message);

            byte[] length =
                BitConverter.GetBytes(data.Length);

            await stream.WriteAsync(length, token);
            await stream.WriteAsync(data, token);

            await stream.FlushAsync(token);
        }


        #endregion
        #region CreatePipeInstance

        private NamedPipeServerStream CreatePipeInstanceBak()
        {
            return new NamedPipeServerStream(
                _pipeName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                4096,
                4096);
        }
        /// <summary>
        /// Allows up to two instances of the pipe name at once: one serving the active client and
        /// one waiting for, or rejecting, the next. Byte mode is used, so message boundaries come
        /// from the length prefix, not from the pipe.
        /// </summary>
        private NamedPipeServerStream CreatePipeInstance()
        {
            return new(
                _pipeName,
                PipeDirection.InOut,
                2,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                4096,
                4096);
        }
        #endregion
        /// <summary>
        /// Returns a copied list of ids, so later connects or disconnects do not change it.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<Guid> GetConnectedClients()
        {
            return _clients.Keys.ToList();
        }

        /// <summary>
        /// Returns false for an unknown id and also for a registered session whose pipe reports it
        /// is disconnected.
        /// </summary>
        public bool IsClientConnected(Guid clientId)
        {
            return _clients.TryGetValue(clientId, out var session)
                && session.Pipe.IsConnected;
        }

        private async Task ClientReceiveLoopBak(
    PipeClientSession session)
        {
            try
            {
                while (
                    !_cts.Token.IsCancellationRequested &&
                    session.Pipe.IsConnected)
                {
                    var request =
                        await ReadMessageAsync(
                            session.Pipe,
                            _cts.Token);

                    if (string.IsNullOrEmpty(request))
                        continue;

                    Logger.Info(
                        $"PIPE RECEIVE <<< " +
                        $"client={session.Id} " +
                        $"size={request.Length} " +
                        $"data={request}");

                    string? response = null;

                    try
                    {
                        if (MessageReceivedTask != null)
                        {
                            response =
                                await MessageReceivedTask(
                                    session.Id,
                                    request);
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        Logger.Info(
                            $"PIPE CLIENT CLOSED client={session.Id}");
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error(
                            $"PIPE CLIENT ERROR client={session.Id}",
                            ex);
                    }

                    if (!string.IsNullOrEmpty(response))
                    {
                        await SendAsync(
                            session.Id,
                            response);
                    }

                    response = null;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException ex)
            {
                Logger.Warn(
                    $"PIPE CLIENT CLOSED " +
                    $"client={session.Id} {ex.Message}");
            }
            catch (System.Exception ex)
            {
                Logger.Error(
                    $"PIPE CLIENT ERROR client={session.Id}",
                    ex);
            }
        }

        /// <summary>
        /// Reads frames from the active client until cancellation, a disconnect or a read failure.
        /// Every way out returns normally, leaving cleanup to HandleActiveClientAsync. Empty or
        /// zero-length frames are skipped, and a handler exception is logged without ending the
        /// loop.
        /// </summary>
        private async Task ClientReceiveLoop(
    PipeClientSession session)
        {
            try
            {
                while (
                    !_cts.Token.IsCancellationRequested &&
                    session.Pipe.IsConnected)
                {
                    var request =
                        await ReadMessageAsync(
                            session.Pipe,
                            _cts.Token);

                    if (string.IsNullOrEmpty(request))
                        continue;

                    Logger.Info(
                        $"PIPE RECEIVE <<< " +
                        $"client={session.Id} " +
                        $"size={request.Length} " +
                        $"data={request}");

                    try
                    {
                        // KHÔNG gửi response từ đây.
                        // App handler sẽ tự gửi result callback.
                        if (MessageReceived != null)
                        {
                            await MessageReceived(
                                session.Id,
                                request);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(
                            $"PIPE MESSAGE HANDLER ERROR client={session.Id}",
                            ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException ex)
            {
                // A frame cut short by the client closing arrives here. A pipe disposed under a
                // pending read, as StopAsync does through RemoveClientAsync, instead ends the loop
                // through the ObjectDisposedException catch below.
                Logger.Warn(
                    $"PIPE CLIENT CLOSED " +
                    $"client={session.Id} {ex.Message}");
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error(
                    $"PIPE CLIENT ERROR client={session.Id}",
                    ex);
            }
        }

        /// <summary>
        /// Reads one frame: exactly four length bytes, then that many payload bytes in chunks of at
        /// most 4096. A length of 10000 reads 4096, 4096 and 1808 bytes. A length of zero or below
        /// returns an empty string without reading further, and a stream that ends mid-frame throws
        /// IOException.
        /// </summary>
        private async Task<string> ReadMessageAsync(
    NamedPipeServerStream pipe,
    CancellationToken token)
        {
            byte[] lengthBuffer = new byte[4];
            await ReadExactAsync(pipe, lengthBuffer, token);

            int length = BitConverter.ToInt32(lengthBuffer, 0);

            if (length <= 0) return string.Empty;

            using MemoryStream buffer = new();
            byte[] chunk = new byte[Math.Min(length, 4096)];
            int remaining = length;

            while (remaining > 0)
            {
                // Each read is capped at the bytes still remaining so it never consumes the start
                // of the next frame.
                int read = await pipe.ReadAsync(
                    chunk.AsMemory(0, Math.Min(chunk.Length, remaining)),
                    token);

                if (read == 0)
                    throw new System.IO.IOException("Pipe disconnected");

                buffer.Write(chunk, 0, read);
                remaining -= read;
            }

            // GetBuffer exposes the stream's internal array, which can be longer than the data, so
            // decoding stops at buffer.Length.
            return System.Text.Encoding.UTF8.GetString(
                buffer.GetBuffer(),
                0,
                (int)buffer.Length);
        }

        /// <summary>
        /// Fills the whole buffer because a single ReadAsync may return fewer bytes than asked. A
        /// return of zero means the other end closed, which is reported as IOException.
        /// </summary>
        private async Task ReadExactAsync(
            Stream stream,
            byte[] buffer,
            CancellationToken token)
        {
            int offset = 0;

            while (offset < buffer.Length)
            {
                int read = await stream.ReadAsync(
                    buffer.AsMemory(offset, buffer.Length - offset),
                    token);

                if (read == 0)
                    throw new System.IO.IOException("Pipe disconnected");

                offset += read;
            }
        }
        /// <summary>
        /// This single slot marks whether an active session exists. ListenLoop takes it with
        /// Wait(0), and it is released in HandleActiveClientAsync's finally or after a failed
        /// registration.
        /// </summary>
        private readonly SemaphoreSlim _activeClientGate = new(1, 1);
        public async Task SendAsyncBak(
            Guid clientId,
            string message)
        {
            if (!_clients.TryGetValue(
                clientId,
                out PipeClientSession? session))
            {
                Logger.Warn(
                    $"PIPE SEND SKIPPED CLIENT NOT FOUND client={clientId}");

                return;
            }

            bool lockAcquired = false;

            try
            {
                await session.WriteLock.WaitAsync(_cts.Token);
                lockAcquired = true;

                if (!_clients.TryGetValue(
                    clientId,
                    out PipeClientSession? activeSession) ||
                    !ReferenceEquals(activeSession, session))
                {
                    Logger.Debug(
                        $"PIPE SEND SKIPPED CLIENT REMOVED client={clientId}");

                    return;
                }

                if (!session.Pipe.IsConnected)
                {
                    Logger.Debug(
                        $"PIPE SEND SKIPPED CLIENT DISCONNECTED client={clientId}");

                    return;
                }

                byte[] data =
                    System.Text.Encoding.UTF8.GetBytes(message);

                byte[] length =
                    BitConverter.GetBytes(data.Length);

                Logger.Info(
                    $"PIPE SEND >>> " +
                    $"client={clientId} " +
                    $"size={data.Length} " +
                    $"msg={message}");

                await session.Pipe.WriteAsync(
                    length,
                    _cts.Token);

                await session.Pipe.WriteAsync(
                    data,
                    _cts.Token);

                await session.Pipe.FlushAsync(
                    _cts.Token);
            }
            catch (OperationCanceledException)
                when (_cts.IsCancellationRequested)
            {
                Logger.Debug(
                    $"PIPE SEND CANCELLED client={clientId}");
            }
            catch (ObjectDisposedException)
            {
                Logger.Debug(
                    $"PIPE SEND ABORTED PIPE DISPOSED client={clientId}");
            }
            catch (IOException ex)
            {
                Logger.Warn(
                    $"PIPE SEND FAILED CLIENT DISCONNECTED " +
                    $"client={clientId} {ex.Message}");
            }
            finally
            {
                if (lockAcquired)
                {
                    session.WriteLock.Release();
                }
            }
        }
        /// <summary>
        /// Sends one frame to a registered client, and the session's WriteLock keeps concurrent
        /// sends from interleaving their length and payload bytes. An unknown client, a
        /// disconnected pipe, cancellation through _cts, a disposed pipe and an IO error are each
        /// logged and return without throwing. Other exceptions reach the caller.
        /// </summary>
        public async Task SendAsync(
    Guid clientId,
    string message)
        {
            if (!_clients.TryGetValue(
                clientId,
                out PipeClientSession? session))
            {
                Logger.Warn(
                    $"PIPE SEND SKIPPED CLIENT NOT FOUND " +
                    $"client={clientId}");

                return;
            }

            bool lockAcquired = false;

            try
            {
                await session.WriteLock.WaitAsync(_cts.Token);
                lockAcquired = true;

                // The session is checked again after the lock is taken, because RemoveClientAsync
                // may have removed it and disposed its pipe while this call waited.
                // ReferenceEquals requires the registered session to be the same object looked up
                // above.
                if (!_clients.TryGetValue(
                    clientId,
                    out PipeClientSession? currentSession) ||
                    !ReferenceEquals(currentSession, session))
                {
                    Logger.Debug(
                        $"PIPE SEND SKIPPED CLIENT REMOVED " +
                        $"client={clientId}");

                    return;
                }

                if (!session.Pipe.IsConnected)
                {
                    Logger.Debug(
                        $"PIPE SEND SKIPPED CLIENT DISCONNECTED " +
                        $"client={clientId}");

                    return;
                }

                Logger.Info(
                    $"PIPE SEND >>> " +
                    $"client={clientId} " +
                    $"size={System.Text.Encoding.UTF8.GetByteCount(message)} " +
                    $"msg={message}");

                await WriteMessageAsync(
                    session.Pipe,
                    message,
                    _cts.Token);
            }
            catch (OperationCanceledException)
                when (_cts.IsCancellationRequested)
            {
                Logger.Debug(
                    $"PIPE SEND CANCELLED client={clientId}");
            }
            catch (ObjectDisposedException)
            {
                Logger.Debug(
                    $"PIPE SEND ABORTED PIPE DISPOSED " +
                    $"client={clientId}");
            }
            catch (IOException ex)
            {
                Logger.Warn(
                    $"PIPE SEND FAILED CLIENT DISCONNECTED " +
                    $"client={clientId} {ex.Message}");
            }
            finally
            {
                if (lockAcquired)
                {
                    session.WriteLock.Release();
                }
            }
        }
        /// <summary>
        /// Sends to each client in turn and awaits each send. Enumerating ConcurrentDictionary keys
        /// tolerates clients joining or leaving meanwhile. A client that fails is logged, and the
        /// rest still get the message.
        /// </summary>
        public async Task BroadcastAsync(string message)
        {
            foreach (Guid client in _clients.Keys)
            {
                try
                {
                    await SendAsync(client, message);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Warn(
                        $"PIPE BROADCAST FAILED " +
                        $"client={client} {ex.Message}");
                }
            }
        }

        /// <summary>
        /// TryRemove lets the removal happen once even when StopAsync and HandleActiveClientAsync
        /// both call this for the same client. The second caller returns at once without raising
        /// ClientDisconnected again.
        /// </summary>
        private async Task RemoveClientAsync(Guid clientId)
        {
            if (!_clients.TryRemove(
                clientId,
                out PipeClientSession? session))
            {
                return;
            }

            bool lockAcquired = false;

            try
            {
                // The wait takes no cancellation token, so it still works during StopAsync after
                // _cts is cancelled. Holding WriteLock lets an in-flight SendAsync finish its
                // frame before the pipe is disposed, and a later send finds the session gone.
                await session.WriteLock.WaitAsync();
                lockAcquired = true;

                try
                {
                    // Disposing the pipe also breaks a pending read in ClientReceiveLoop. That
                    // ends the loop and lets HandleActiveClientAsync release the gate.
                    session.Pipe.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Debug(
                        $"PIPE DISPOSE ERROR client={clientId} {ex.Message}");
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    session.WriteLock.Release();
                }
            }

            Logger.Info(
                $"PIPE CLIENT DISCONNECTED " +
                $"id={clientId} " +
                $"total={_clients.Count}");

            try
            {
                ClientDisconnected?.Invoke(clientId);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    $"PIPE CLIENT DISCONNECTED EVENT ERROR client={clientId}",
                    ex);
            }
        }
        /// <summary>
        /// The order of steps matters. Cancelling first stops the accept loop's wait and any reads
        /// or sends using _cts. Removing each session then disposes its pipe and raises
        /// ClientDisconnected. Last, the listener task is awaited so the method returns only after
        /// ListenLoop exits. Errors are logged, not thrown.
        /// </summary>
        public async Task StopAsync()
        {
            try
            {
                Logger.Debug(
                    "PIPE SERVER STOP " + _pipeName);

                // Stop accept loop
                if (!_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                }

                // Disconnect toàn bộ client
                foreach (Guid client in _clients.Keys)
                {
                    await RemoveClientAsync(client);
                }

                // Chờ listener loop thoát
                if (_listenerTask != null)
                {
                    try
                    {
                        await _listenerTask;
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                Logger.Info(
                    "PIPE SERVER STOPPED " + _pipeName);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "PIPE STOP ERROR",
                    ex);
            }
        }
        /// <summary>
        /// Returns without waiting. StopAsync runs in the background, and _cts is disposed only
        /// after it finishes, so the token stays usable for the stop itself. A second call does
        /// nothing, and StartAsync throws afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            _ = StopAsync()
                .ContinueWith(
                    _ => _cts.Dispose(),
                    TaskScheduler.Default);

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Holds per-connection state. WriteLock serializes SendAsync writers on this pipe with
        /// RemoveClientAsync's dispose.
        /// </summary>
        private class PipeClientSession
        {
            public Guid Id { get; set; }

            public NamedPipeServerStream Pipe { get; set; } = null!;

            public DateTime ConnectedTime { get; set; }

            public SemaphoreSlim WriteLock { get; } = new(1, 1);
        }
        public class PipeRequestContext
        {
            public Guid ClientId { get; set; }

            public string? Request { get; set; }
        }
    }
}
