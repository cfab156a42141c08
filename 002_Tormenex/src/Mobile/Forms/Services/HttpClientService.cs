/*
 * Wraps HttpClient for JSON calls. Each overload without a token passes CancellationToken.None,
 * and each typed overload goes through the matching JToken overload and then ToObject<T>. Only the
 * two JToken methods send requests; POST serializes the payload with Json.NET into a UTF-8
 * application/json body. Both read the response as a string, throw on a non-success status, and
 * otherwise parse the text as JSON. The client is built once in the constructor through a virtual
 * factory, and the static extensions repeat the POST path for any HttpClient.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Tormenex.Mobile.Forms.Services
{
    public class HttpServiceClient
    {
        public HttpClient HttpClient { get; protected set; }

        public HttpServiceClient()
        {
            HttpClient = CreateHttpClient();
        }

        /// <summary>
        /// Runs from the base constructor, so an override executes before any derived constructor
        /// body and cannot use fields that body would set.
        /// </summary>
        protected virtual HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }

        public virtual Task<T> Get<T>(Uri uri)
        {
            return Get<T>(uri, CancellationToken.None);
        }

        public virtual async Task<T> Get<T>(Uri uri, CancellationToken ct)
        {
            var data = await Get(uri, ct);
            // A null token becomes default(T): null for reference types, 0 for int.
            return data != null ? data.ToObject<T>() : default;
        }

        public virtual Task<JToken> Get(Uri uri)
        {
            return Get(uri, CancellationToken.None);
        }

        public virtual async Task<JToken> Get(Uri uri, CancellationToken ct)
        {
            var httpResponse = await HttpClient.GetAsync(uri, ct);
            // The body is read before the status is checked, so a failed request's content is
            // consumed before the exception.
            var data = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                // Any status outside 200–299, such as 404 or 500, ends here with a plain Exception
                // that carries neither the status nor the body.
                throw new Exception();
            }

            return JToken.Parse(data);
        }

        public virtual Task<T> Post<T>(Uri uri, object data)
        {
            return Post<T>(uri, data, CancellationToken.None);
        }

        public virtual async Task<T> Post<T>(Uri uri, object data, CancellationToken ct)
        {
            var d = await Post(uri, data, ct);
            return d != null ? d.ToObject<T>() : default;
        }

        public virtual Task<JToken> Post(Uri uri, object data)
        {
            return Post(uri, data, CancellationToken.None);
        }

        public virtual async Task<JToken> Post(Uri uri, object data, CancellationToken ct)
        {
            // Json.NET uses default settings here, and a null payload is sent as the JSON text
            // null.
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            var httpResponse = await HttpClient.PostAsync(uri, content, ct);
            var result = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new Exception();
            }

            return JToken.Parse(result);
        }
    }

    /// <summary>
    /// Gives callers that hold a bare HttpClient the same POST pipeline as HttpServiceClient.Post.
    /// </summary>
    public static class HttpClientExtensions
    {
        public static Task<T> Post<T>(this HttpClient httpClient, Uri uri, object data)
        {
            return Post<T>(httpClient, uri, data, CancellationToken.None);
        }

        public static async Task<T> Post<T>(this HttpClient httpClient, Uri uri, object data, CancellationToken ct)
        {
            var d = await Post(httpClient, uri, data, ct);
            return d != null ? d.ToObject<T>() : default;
        }

        public static Task<JToken> Post(this HttpClient httpClient, Uri uri, object data)
        {
            return Post(httpClient, uri, data, CancellationToken.None);
        }

        public static async Task<JToken> Post(this HttpClient httpClient, Uri uri, object data, CancellationToken ct)
        {
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            var httpResponse = await httpClient.PostAsync(uri, content, ct);
            var result = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new Exception();
            }

            return JToken.Parse(result);
        }
    }
}
