/*
 * Request body for the invoke route: Service selects a registered object, Method a public method
 * on it, and Parameters its arguments in order.
 */
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic.Dto
{
    public class InvokeInput
    {
        public string Method { get; set; }

        public List<object> Parameters { get; set; }

        public Dictionary<int, string> ParameterTypes { get; set; }

        public string Service { get; set; }
    }
}
