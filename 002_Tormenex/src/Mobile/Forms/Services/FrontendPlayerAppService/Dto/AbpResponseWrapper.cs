/*
 * Generic envelope of backend responses: success and unauthorized flags, the error kept as a raw
 * JSON token, and the payload of type T in Result.
 */
using Newtonsoft.Json.Linq;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class AbpResponseWrapper<T>
    {
        public bool Success { get; set; }

        public bool UnAuthorizedRequest { get; set; }

        public JToken Error { get; set; }

        public T Result { get; set; }
    }
}
