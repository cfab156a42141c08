// Stand-in for EmbedIO's CorsModule: adds the CORS headers for the given origins and answers OPTIONS preflight requests.
namespace EmbedIO.Cors
{
    public class CorsModule : WebModuleBase
    {
        readonly string _origins;
        readonly string _headers;
        readonly string _methods;

        public CorsModule(string baseRoute, string origins, string headers, string methods) : base(baseRoute)
        {
            _origins = origins;
            _headers = headers;
            _methods = methods;
        }

        internal override Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            var headers = context.RawResponse.Headers;
            var origin = context.Request.Headers["Origin"];
            if (_origins == "*")
                headers["Access-Control-Allow-Origin"] = "*";
            else if (origin != null && _origins.Split(',').Select(o => o.Trim()).Contains(origin, StringComparer.OrdinalIgnoreCase))
                headers["Access-Control-Allow-Origin"] = origin;
            else
                return Task.FromResult(false);

            if (context.Request.HttpMethod != "OPTIONS")
                return Task.FromResult(false);

            // Preflight: allow what was asked for ("*") or the configured lists, then end with an empty 200.
            var requestedHeaders = context.Request.Headers["Access-Control-Request-Headers"];
            var requestedMethod = context.Request.Headers["Access-Control-Request-Method"];
            var allowHeaders = _headers == "*" ? requestedHeaders : _headers;
            var allowMethods = _methods == "*" ? requestedMethod : _methods;
            if (!string.IsNullOrEmpty(allowHeaders))
                headers["Access-Control-Allow-Headers"] = allowHeaders;
            if (!string.IsNullOrEmpty(allowMethods))
                headers["Access-Control-Allow-Methods"] = allowMethods;
            context.RawResponse.StatusCode = 200;
            return Task.FromResult(true);
        }
    }
}
