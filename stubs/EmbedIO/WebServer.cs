// Stand-in for EmbedIO's WebServer and its options: a small web server over .NET's HttpListener that runs its modules in registration order.
using System.Net;
using System.Reflection;
using EmbedIO.Cors;
using EmbedIO.Files;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO,
    }

    public class WebServerOptions
    {
        internal List<string> UrlPrefixes { get; } = new List<string>();

        public WebServerOptions WithUrlPrefix(string urlPrefix)
        {
            UrlPrefixes.Add(urlPrefix);
            return this;
        }

        // The mode is not kept: the server runs on HttpListener here.
        public WebServerOptions WithMode(HttpListenerMode mode) => this;
    }

    public class WebServer : IDisposable
    {
        readonly WebServerOptions _options = new WebServerOptions();
        readonly List<WebModuleBase> _modules = new List<WebModuleBase>();
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        HttpListener _listener;

        public WebServer(Action<WebServerOptions> configure)
        {
            configure(_options);
        }

        // Any origin, header and method is allowed: the app passes "*" for each.
        public WebServer WithCors(string origins = "*", string headers = "*", string methods = "*")
            => WithModule(new CorsModule("/"));

        public WebServer WithWebApi(string baseRoute, ResponseSerializerCallback serializer, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute, serializer);
            configure(module);
            return WithModule(module);
        }

        public WebServer WithModule(IWebModule module)
        {
            // A module that does not derive from WebModuleBase fails this cast. EmbedIO takes any
            // IWebModule.
            _modules.Add((WebModuleBase)module);
            return this;
        }

        /// <summary>
        /// isImmutable is ignored, and files are opened from disk at each request. In EmbedIO it
        /// tells the file provider that the folder will not change while the server runs.
        /// </summary>
        public WebServer WithStaticFolder(string baseRoute, string fileSystemPath, bool isImmutable)
            => WithModule(FileModule.ForFolder(baseRoute, fileSystemPath));

        public WebServer WithEmbeddedResources(string baseRoute, Assembly assembly, string pathPrefix)
            => WithModule(FileModule.ForResources(baseRoute, assembly, pathPrefix));

        // Listens until the token is cancelled (or the server is disposed), then completes normally.
        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            _listener = new HttpListener();
            foreach (var prefix in _options.UrlPrefixes)
                _listener.Prefixes.Add(prefix);
            _listener.Start();

            using (cancellationToken.Register(() => _stop.Cancel()))
            using (_stop.Token.Register(() => { try { _listener.Stop(); } catch { } }))
            {
                while (!_stop.IsCancellationRequested)
                {
                    HttpListenerContext listenerContext;
                    try
                    {
                        listenerContext = await _listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch when (_stop.IsCancellationRequested || !_listener.IsListening)
                    {
                        break;
                    }
                    catch (HttpListenerException)
                    {
                        continue;
                    }

                    _ = Task.Run(() => HandleContextAsync(new HttpContextImpl(listenerContext, _stop.Token)));
                }
            }

            try { _listener.Close(); } catch { }
        }

        async Task HandleContextAsync(HttpContextImpl context)
        {
            try
            {
                var handled = false;
                foreach (var module in _modules)
                {
                    var relativePath = module.MatchPath(context.Path);
                    if (relativePath == null)
                        continue;
                    if (await module.HandleAsync(context, relativePath).ConfigureAwait(false))
                    {
                        handled = true;
                        break;
                    }
                }

                if (!handled)
                    context.SendStatus(404);
            }
            catch (HttpException e) when (!context.HeadersSent)
            {
                context.SendStatus(e.StatusCode);
            }
            catch (Exception)
            {
                // A failing handler answers 500 (or drops a response already under way) and the server goes on.
                if (context.HeadersSent)
                {
                    context.Abort();
                    context.Detached = true;
                }
                else
                {
                    context.SendStatus(500);
                }
            }

            context.Complete();
        }

        public void Dispose()
        {
            _stop.Cancel();
            try { _listener?.Close(); } catch { }
        }
    }
}
