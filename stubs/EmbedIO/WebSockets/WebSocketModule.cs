// Stand-in for EmbedIO.WebSockets.WebSocketModule: accepts WebSocket upgrades on its path, keeps the open sockets, broadcasts text and hands incoming messages to OnMessageReceivedAsync.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

namespace EmbedIO.WebSockets
{
    // The app's handler reads neither the context nor the result, so they carry nothing.
    public interface IWebSocketContext
    {
    }

    /// <summary>
    /// Unlike EmbedIO's result, which reports the message type, byte count, end of message and
    /// close status, this stub's result has no members, so OnMessageReceivedAsync learns nothing
    /// from it beyond the buffer.
    /// </summary>
    public interface IWebSocketReceiveResult
    {
    }

    public abstract class WebSocketModule : WebModuleBase
    {
        // The sockets outlive no server: each closes when the server that accepted it stops, so the module can be attached to a new one.
        readonly ConcurrentDictionary<SocketContext, byte> _contexts = new ConcurrentDictionary<SocketContext, byte>();
        readonly bool _enableConnectionWatchdog;

        protected WebSocketModule(string urlPath, bool enableConnectionWatchdog) : base(urlPath)
        {
            _enableConnectionWatchdog = enableConnectionWatchdog;
        }

        protected abstract Task OnMessageReceivedAsync(IWebSocketContext context, byte[] buffer, IWebSocketReceiveResult result);

        // Sends one text message to every open socket; completes at once when there are none.
        protected Task BroadcastAsync(string payload)
        {
            var bytes = Encoding.UTF8.GetBytes(payload);
            return Task.WhenAll(_contexts.Keys.Select(c => SendAsync(c, bytes)));
        }

        async Task SendAsync(SocketContext context, byte[] bytes)
        {
            await context.SendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (context.WebSocket.State != WebSocketState.Open)
                {
                    _contexts.TryRemove(context, out _);
                    return;
                }
                await context.WebSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                _contexts.TryRemove(context, out _);
                context.WebSocket.Abort();
            }
            finally
            {
                context.SendLock.Release();
            }
        }

        internal override async Task<bool> HandleAsync(HttpContextImpl httpContext, string relativePath)
        {
            if (relativePath != "/" || !httpContext.Request.IsWebSocketRequest)
            {
                httpContext.SendStatus(400);
                return true;
            }

            httpContext.Detached = true;
            var keepAlive = _enableConnectionWatchdog ? TimeSpan.FromSeconds(30) : System.Net.WebSockets.WebSocket.DefaultKeepAliveInterval;
            var accepted = await httpContext.ListenerContext.AcceptWebSocketAsync(null, keepAlive).ConfigureAwait(false);
            var context = new SocketContext(accepted.WebSocket);
            _contexts.TryAdd(context, 0);
            try
            {
                await ReceiveLoopAsync(context, httpContext.ServerStopping).ConfigureAwait(false);
            }
            catch (Exception)
            {
                context.WebSocket.Abort();
            }
            finally
            {
                _contexts.TryRemove(context, out _);
                context.WebSocket.Dispose();
            }
            return true;
        }

        async Task ReceiveLoopAsync(SocketContext context, CancellationToken serverStopping)
        {
            var socket = context.WebSocket;
            var buffer = new byte[4096];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                // Cancelling a receive aborts the socket: that is how it closes when its server stops.
                var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), serverStopping).ConfigureAwait(false);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                    break;
                }
                message.Write(buffer, 0, received.Count);
                if (!received.EndOfMessage)
                    continue;

                var bytes = message.ToArray();
                message.SetLength(0);
                await OnMessageReceivedAsync(context, bytes, new ReceiveResult()).ConfigureAwait(false);
            }
        }

        sealed class SocketContext : IWebSocketContext
        {
            public SocketContext(System.Net.WebSockets.WebSocket webSocket) => WebSocket = webSocket;

            public System.Net.WebSockets.WebSocket WebSocket { get; }

            public SemaphoreSlim SendLock { get; } = new SemaphoreSlim(1, 1);
        }

        sealed class ReceiveResult : IWebSocketReceiveResult
        {
        }
    }
}
