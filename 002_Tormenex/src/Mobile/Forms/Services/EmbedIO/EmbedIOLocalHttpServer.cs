using EmbedIO;
using EmbedIO.Files;
using EmbedIO.WebApi;
using EmbedIO.WebSockets;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Ioc;
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

using GLC = Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic;
using Unity.Lifetime;
using Unity;

namespace Tormenex.Mobile.Forms.Services.EmbedIO
{
    public class EmbedIOLocalHttpServer
    {
        readonly GameLogicWebSocketModule _gameLogicWebSocketModule;
        private static JsonSerializerSettings s_jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.None
        };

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
                await Stop();

                using (var server = new WebServer(
                    o => o
                        .WithUrlPrefix($@"http://*:{59002}/")
                        .WithMode(HttpListenerMode.EmbedIO))
                        
                    .WithCors("*", "*", "*")
                    .WithWebApi("/api/gameLogic", SerializeResponseJson, m => m.WithController(() => _containerProvider.Resolve<GLC.GameLogicApiController>()))
					.WithModule(_gameLogicWebSocketModule)
					.WithStaticFolder("/_appData", FileSystem.AppDataDirectory, false)
					.WithEmbeddedResources("/_resources", GetType().Assembly, $"{nameof(Tormenex)}.{nameof(Mobile)}.{nameof(Forms)}.Resources"))
                {
                    _cts = new CancellationTokenSource();

                    _runTask = server.RunAsync(_cts.Token);

                    await _runTask;
                }
            }
            catch (Exception ex)
            {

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
                    await _runTask;
                }
                catch { }
            }
        }

        public static async Task<T> DeserializeRequestJson<T>(IHttpContext context)
        {
            return JsonConvert.DeserializeObject<T>(await context.OpenRequestText().ReadToEndAsync(), s_jsonSerializerSettings);
        }

        static async Task SerializeResponseJson(IHttpContext context, object data)
        {
            context.Response.ContentType = MimeType.Json;
            
            using (var text = context.OpenResponseText(new UTF8Encoding(false)))
				await text.WriteAsync(JsonConvert.SerializeObject(data, s_jsonSerializerSettings)).ConfigureAwait(false);
        }
    }

    public class GameLogicWebSocketModule : WebSocketModule
    {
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

        protected override Task OnMessageReceivedAsync(IWebSocketContext context, byte[] buffer, IWebSocketReceiveResult result)
        {
            return Task.CompletedTask;
        }
    }
}
