// Stand-in for EmbedIO's CorsModule: allows any origin ("*") and answers OPTIONS preflight requests with what they ask for.
namespace EmbedIO.Cors
{
    public class CorsModule : WebModuleBase
    {
        public CorsModule(string baseRoute) : base(baseRoute)
        {
        }

        internal override Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            var headers = context.RawResponse.Headers;
            headers["Access-Control-Allow-Origin"] = "*";
            if (context.Request.HttpMethod != "OPTIONS")
                return Task.FromResult(false);

            // Preflight: allow the headers and method asked for, then end with an empty 200.
            var requestedHeaders = context.Request.Headers["Access-Control-Request-Headers"];
            var requestedMethod = context.Request.Headers["Access-Control-Request-Method"];
            if (!string.IsNullOrEmpty(requestedHeaders))
                headers["Access-Control-Allow-Headers"] = requestedHeaders;
            if (!string.IsNullOrEmpty(requestedMethod))
                headers["Access-Control-Allow-Methods"] = requestedMethod;
            context.RawResponse.StatusCode = 200;
            return Task.FromResult(true);
        }
    }
}
