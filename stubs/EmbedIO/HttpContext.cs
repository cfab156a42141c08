// Stand-in for EmbedIO's HTTP context, module and helper types (IHttpContext, IHttpRequest, IHttpResponse, IWebModule, HttpException, HttpVerbs, MimeType, serializer delegates).
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace EmbedIO
{
    public enum HttpVerbs
    {
        Any,
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put,
    }

    public static class MimeType
    {
        public const string Json = "application/json";
    }

    public delegate Task ResponseSerializerCallback(IHttpContext context, object data);

    public delegate Task<T> RequestDeserializerCallback<T>(IHttpContext context);

    public interface IHttpResponse
    {
        string ContentType { get; set; }
    }

    public interface IHttpRequest
    {
        NameValueCollection Headers { get; }

        IPEndPoint RemoteEndPoint { get; }
    }

    public interface IHttpContext
    {
        IHttpRequest Request { get; }

        IHttpResponse Response { get; }

        TextReader OpenRequestText();

        TextWriter OpenResponseText(Encoding encoding = null);

        Task<T> GetRequestDataAsync<T>(RequestDeserializerCallback<T> deserializer);
    }

    public interface IWebModule
    {
        string BaseRoute { get; }
    }

    public abstract class WebModuleBase : IWebModule
    {
        protected WebModuleBase(string baseRoute)
        {
            BaseRoute = baseRoute.Length > 1 ? baseRoute.TrimEnd('/') : "/";
        }

        public string BaseRoute { get; }

        // The path below BaseRoute ("/" at least), or null when the request is not for this module.
        internal string MatchPath(string path)
        {
            if (BaseRoute == "/")
                return path;
            if (path == BaseRoute)
                return "/";
            return path.StartsWith(BaseRoute + "/", StringComparison.Ordinal) ? path.Substring(BaseRoute.Length) : null;
        }

        public virtual bool IsFinalHandler => true;

        protected virtual Task OnRequestAsync(IHttpContext context) => Task.CompletedTask;

        // Returns true when the module answered the request; one that is not a final handler lets the next modules run.
        internal virtual async Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            await OnRequestAsync(context).ConfigureAwait(false);
            return IsFinalHandler;
        }
    }

    // Thrown by a module to answer the request with a status code.
    public class HttpException : Exception
    {
        HttpException(int statusCode) => StatusCode = statusCode;

        public int StatusCode { get; }

        /// <summary>
        /// Only Forbidden is given here. EmbedIO's HttpException also has public constructors and
        /// factories for other codes, such as NotFound.
        /// </summary>
        public static HttpException Forbidden() => new HttpException(403);
    }

    internal sealed class HttpRequestImpl : IHttpRequest
    {
        readonly HttpListenerRequest _request;

        public HttpRequestImpl(HttpListenerRequest request) => _request = request;

        public NameValueCollection Headers => _request.Headers;

        public IPEndPoint RemoteEndPoint => _request.RemoteEndPoint;
    }

    internal sealed class HttpResponseImpl : IHttpResponse
    {
        readonly HttpListenerResponse _response;

        public HttpResponseImpl(HttpListenerResponse response) => _response = response;

        public string ContentType
        {
            get => _response.ContentType;
            set => _response.ContentType = value;
        }
    }

    internal sealed class HttpContextImpl : IHttpContext
    {
        MemoryStream _buffer;

        public HttpContextImpl(HttpListenerContext listenerContext, CancellationToken serverStopping)
        {
            ListenerContext = listenerContext;
            ServerStopping = serverStopping;
            Path = listenerContext.Request.Url.AbsolutePath;
            Response = new HttpResponseImpl(listenerContext.Response);
        }

        public HttpListenerContext ListenerContext { get; }

        public CancellationToken ServerStopping { get; }

        public string Path { get; }

        public HttpListenerRequest Request => ListenerContext.Request;

        IHttpRequest IHttpContext.Request => new HttpRequestImpl(Request);

        public HttpListenerResponse RawResponse => ListenerContext.Response;

        public IHttpResponse Response { get; }

        // Set when a module took over the connection (WebSocket) or already wrote to the output stream.
        public bool Detached { get; set; }

        public bool HeadersSent { get; set; }

        public HttpVerbs Verb => Enum.TryParse<HttpVerbs>(Request.HttpMethod, true, out var verb) ? verb : HttpVerbs.Any;

        public TextReader OpenRequestText() => new StreamReader(Request.InputStream, Request.ContentEncoding ?? Encoding.UTF8);

        /// <summary>
        /// Text written here is buffered in memory and sent with a Content-Length only when
        /// Complete runs. EmbedIO's writer goes to the response stream instead.
        /// </summary>
        public TextWriter OpenResponseText(Encoding encoding = null)
        {
            encoding ??= new UTF8Encoding(false);
            RawResponse.ContentEncoding = encoding;
            _buffer ??= new MemoryStream();
            return new StreamWriter(_buffer, encoding, 4096, leaveOpen: true);
        }

        public Task<T> GetRequestDataAsync<T>(RequestDeserializerCallback<T> deserializer) => deserializer(this);

        public void SendStatus(int statusCode)
        {
            var reason = ((HttpStatusCode)statusCode).ToString();
            RawResponse.StatusCode = statusCode;
            RawResponse.ContentType = "text/html";
            _buffer = new MemoryStream(Encoding.UTF8.GetBytes($"<html><body><h1>{statusCode} {reason}</h1></body></html>"));
        }

        // Sends what was buffered and ends the response.
        public void Complete()
        {
            if (Detached)
                return;
            try
            {
                if (_buffer != null)
                {
                    var body = _buffer.ToArray();
                    RawResponse.ContentLength64 = body.Length;
                    RawResponse.OutputStream.Write(body, 0, body.Length);
                }
                else if (!HeadersSent)
                {
                    RawResponse.ContentLength64 = 0;
                }
                RawResponse.Close();
            }
            catch
            {
                Abort();
            }
        }

        public void Abort()
        {
            try { RawResponse.Abort(); } catch { }
        }
    }
}
