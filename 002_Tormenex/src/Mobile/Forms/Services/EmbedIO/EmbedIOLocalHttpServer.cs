/*
 * Runs a local HTTP server on a fixed port that serves a JSON game logic API, a WebSocket
 * endpoint, the app data folder and embedded resources. Start builds the server and keeps its
 * cancellation source and run task in fields, then waits on that run until Stop cancels it. Start
 * calls Stop first, so an earlier run ends before a new one begins. Requests to the API and the
 * data folder first pass through a check that refuses any request that is not local with 403. JSON
 * in both directions uses one shared set of camelCase settings.
 */
using EmbedIO;
using EmbedIO.Files;
using EmbedIO.WebApi;
using EmbedIO.WebSockets;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Ioc;
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;

using GLC = Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic;
using Unity.Lifetime;
using Unity;

namespace Tormenex.Mobile.Forms.Services.EmbedIO
{
    public class EmbedIOLocalHttpServer
    {
        readonly GameLogicWebSocketModule _gameLogicWebSocketModule;
        /// <summary>
        /// Shared by request reading and response writing: properties are camelCase, reference
        /// loops are skipped instead of throwing, and output has no indentation.
        /// </summary>
        private static JsonSerializerSettings s_jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.None
        };

        /// <summary>
        /// Set by Start and awaited by Stop, so Stop can wait for the server to finish shutting
        /// down.
        /// </summary>
        Task _runTask;

        CancellationTokenSource _cts;

        IContainerProvider _containerProvider;

        public EmbedIOLocalHttpServer(GameLogicWebSocketModule gameLogicWebSocketModule, IContainerProvider containerProvider)
        {
            _gameLogicWebSocketModule = gameLogicWebSocketModule;
            _containerProvider = containerProvider;
        }

        public async Task Start()
        {
            try
            {
                // Ends and waits for any earlier run, so the new server does not compete for the
                // same port.
                await Stop();

                // Modules see a request in the order they are added. Each LocalRequestsModule is
                // not a final handler, so a request that passes its check goes on to the next
                // module with the same route. The API controller is resolved from the container
                // through the factory.
                using (var server = new WebServer(
                    o => o
                        .WithUrlPrefix($"http://*:{Constants.LocalHttpServerPort}/")
                        .WithMode(HttpListenerMode.EmbedIO))
                        
                    .WithCors("*", "*", "*")
                    .WithModule(new LocalRequestsModule("/api/gameLogic"))
                    .WithWebApi("/api/gameLogic", SerializeResponseJson, m => m.WithController(() => _containerProvider.Resolve<GLC.GameLogicApiController>()))
					.WithModule(_gameLogicWebSocketModule)
					.WithModule(new LocalRequestsModule("/_appData"))
					.WithStaticFolder("/_appData", FileSystem.AppDataDirectory, false)
					.WithEmbeddedResources("/_resources", GetType().Assembly, $"{nameof(Tormenex)}.{nameof(Mobile)}.{nameof(Forms)}.Resources"))
                {
                    _cts = new CancellationTokenSource();

                    _runTask = server.RunAsync(_cts.Token);

                    // The returned task stays pending until Stop cancels the token. The using
                    // block then disposes the server.
                    await _runTask;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and not rethrown, so awaiting Start never throws.
                _containerProvider.Resolve<IExceptionTracker>().TrackException(ex);
            }
        }

        public async Task Stop()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            if (_runTask != null)
            {
                try
                {
                    // Waiting lets the old server release its resources. Its errors are ignored
                    // here because Start already reports them.
                    await _runTask;
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads the whole request body as one string, then deserializes it with the shared
        /// settings.
        /// </summary>
        public static async Task<T> DeserializeRequestJson<T>(IHttpContext context)
        {
            return JsonConvert.DeserializeObject<T>(await context.OpenRequestText().ReadToEndAsync(), s_jsonSerializerSettings);
        }

        static async Task SerializeResponseJson(IHttpContext context, object data)
        {
            context.Response.ContentType = MimeType.Json;
            
            // UTF8Encoding(false) writes no byte-order mark, so the body begins directly with the
            // JSON.
            using (var text = context.OpenResponseText(new UTF8Encoding(false)))
				await text.WriteAsync(JsonConvert.SerializeObject(data, s_jsonSerializerSettings)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Answers 403 to a request from another host, or from a page of another origin than the
    /// app's own, so that only the app's pages reach the game logic API and its data folder.
    /// </summary>
    public class LocalRequestsModule : WebModuleBase
    {
        public LocalRequestsModule(string baseRoute) : base(baseRoute)
        {
        }

        public override bool IsFinalHandler => false;

        protected override Task OnRequestAsync(IHttpContext context)
        {
            var origin = context.Request.Headers["Origin"];
            if (!IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address)
                || (origin != null && origin != $"http://127.0.0.1:{Constants.LocalHttpServerPort}"))
                throw HttpException.Forbidden();

            return Task.CompletedTask;
        }
    }

    public class GameLogicWebSocketModule : WebSocketModule
    {
        /// <summary>
        /// Static, so it is shared by every instance. Broadcasts run one at a time instead of
        /// interleaving on the sockets.
        /// </summary>
        static readonly AsyncLock s_lock = new AsyncLock();

        public GameLogicWebSocketModule() : base("/ws", true)
        {
        }

        public async Task BroadcastMessage(object data)
        {
            using (await s_lock.LockAsync())
            {
                await BroadcastAsync(Newtonsoft.Json.JsonConvert.SerializeObject(data));
            }
        }

        /// <summary>
        /// Messages from clients are ignored. The socket is used only to push broadcasts out.
        /// </summary>
        protected override Task OnMessageReceivedAsync(IWebSocketContext context, byte[] buffer, IWebSocketReceiveResult result)
        {
            return Task.CompletedTask;
        }
    }
}
