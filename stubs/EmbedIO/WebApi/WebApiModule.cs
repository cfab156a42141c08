// Stand-in for EmbedIO.WebApi.WebApiModule: routes requests to [Route] methods of controllers made per request, and passes each result to the serializer.
using System.Reflection;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    public class WebApiModule : WebModuleBase
    {
        readonly ResponseSerializerCallback _serializer;
        readonly List<(HttpVerbs Verb, string Route, MethodInfo Method, Func<WebApiController> Factory)> _routes =
            new List<(HttpVerbs, string, MethodInfo, Func<WebApiController>)>();

        public WebApiModule(string baseRoute, ResponseSerializerCallback serializer) : base(baseRoute)
        {
            _serializer = serializer;
        }

        public WebApiModule WithController<TController>(Func<TController> factory)
            where TController : WebApiController
        {
            foreach (var method in typeof(TController).GetMethods(BindingFlags.Public | BindingFlags.Instance))
            foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                _routes.Add((route.Verb, route.Route, method, () => factory()));
            return this;
        }

        internal override async Task<bool> HandleAsync(HttpContextImpl context, string relativePath)
        {
            // Exact, case-sensitive match of the path and the verb; anything else gives 404.
            var verb = context.Verb;
            var match = _routes.FirstOrDefault(r => r.Route == relativePath && (r.Verb == verb || r.Verb == HttpVerbs.Any));
            if (match.Method == null)
            {
                context.SendStatus(404);
                return true;
            }

            var controller = match.Factory();
            controller.HttpContext = context;

            // Route methods take no arguments: they read the request through HttpContext.
            object returned;
            try
            {
                returned = match.Method.Invoke(controller, null);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }

            var returnType = match.Method.ReturnType;
            if (returned is Task task)
            {
                await task.ConfigureAwait(false);
                if (!returnType.IsGenericType)
                    return true;
                returned = returnType.GetProperty("Result").GetValue(task);
            }
            else if (returnType == typeof(void))
            {
                return true;
            }

            // The result goes to the serializer even when it is null.
            await _serializer(context, returned).ConfigureAwait(false);
            return true;
        }
    }
}
