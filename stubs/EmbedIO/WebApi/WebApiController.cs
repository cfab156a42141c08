// Stand-in for EmbedIO.WebApi.WebApiController: base of the controllers; the module sets HttpContext before calling a route method.
namespace EmbedIO.WebApi
{
    public abstract class WebApiController
    {
        public IHttpContext HttpContext { get; internal set; }
    }
}
