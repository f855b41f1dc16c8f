// Stand-in for the product's REST client: a small working client over HttpClient and Json.NET (VALNEVIK.Huxley.Utilities.RestClient).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.Utilities.RestClient
{
    /// <summary>Calls a JSON API at one address; each call may add headers of its own.</summary>
    public interface IHttpRestClient : IDisposable
    {
        RestResponse PostJson(string path, object body);
        T GetJson<T>(string path, Action<StringDictionary> headers);
        Task<HttpResponseMessage> Get(string path);
        Task<HttpResponseMessage> Get(string path, Action<StringDictionary> headers);
        Task<HttpResponseMessage> PostJson(string path, object body, Action<StringDictionary> headers);
        Task<HttpResponseMessage> PutJson(string path, object body, Action<StringDictionary> headers);
    }

    public static class RestClient
    {
        public interface IHttpRestClient : global::VALNEVIK.Huxley.Utilities.RestClient.IHttpRestClient
        {
        }
    }

    public class HttpRestClient : RestClient.IHttpRestClient
    {
        private readonly HttpClient _client;

        public HttpRestClient(string domain, StringDictionary headers)
        {
            _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(domain.TrimEnd('/') + "/") };
            foreach (DictionaryEntry header in headers)
            {
                _client.DefaultRequestHeaders.TryAddWithoutValidation((string)header.Key, (string)header.Value);
            }
        }

        /// <summary>A client that gives up on a request after the timeout (it shows no client certificate: its callers give none).</summary>
        public HttpRestClient(string domain, StringDictionary headers, X509Certificate2 certificate, TimeSpan timeout)
            : this(domain, headers)
        {
            _client.Timeout = timeout;
        }

        public RestResponse PostJson(string path, object body)
        {
            var response = PostJson(path, body, null).GetAwaiter().GetResult();
            return new RestResponse(Read(response));
        }

        public T GetJson<T>(string path, Action<StringDictionary> headers)
        {
            var response = Get(path, headers).GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<T>(Read(response));
        }

        public Task<HttpResponseMessage> Get(string path)
        {
            return Get(path, null);
        }

        public Task<HttpResponseMessage> Get(string path, Action<StringDictionary> headers)
        {
            return Send(HttpMethod.Get, path, null, headers);
        }

        public Task<HttpResponseMessage> PostJson(string path, object body, Action<StringDictionary> headers)
        {
            return Send(HttpMethod.Post, path, body, headers);
        }

        public Task<HttpResponseMessage> PutJson(string path, object body, Action<StringDictionary> headers)
        {
            return Send(HttpMethod.Put, path, body, headers);
        }

        private Task<HttpResponseMessage> Send(HttpMethod method, string path, object body, Action<StringDictionary> headers)
        {
            var request = new HttpRequestMessage(method, path.TrimStart('/'));
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            var extraHeaders = new StringDictionary();
            headers?.Invoke(extraHeaders);
            foreach (DictionaryEntry header in extraHeaders)
            {
                if (!request.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove((string)header.Key);
                    request.Content.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value);
                }
            }
            return _client.SendAsync(request);
        }

        private static string Read(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new RestClientHttpException(response.StatusCode, response.Headers, text);
            }
            return text;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }

    public static class HttpResponseExtensions
    {
        /// <summary>Waits for the answer (up to the timeout) and reads its JSON body as T; an answer that is not a success is thrown as a RestClientHttpException.</summary>
        public static T WaitForResponseAndDeserializeAsJson<T>(this Task<HttpResponseMessage> request, TimeSpan timeout)
        {
            if (!request.Wait(timeout))
            {
                throw new TimeoutException("No answer came within " + timeout + ".");
            }
            var response = request.Result;
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new RestClientHttpException(response.StatusCode, response.Headers, text);
            }
            return JsonConvert.DeserializeObject<T>(text);
        }
    }

    public class RestResponse
    {
        private readonly string _body;

        public RestResponse(string body)
        {
            _body = body;
        }

        public T GetJson<T>()
        {
            return JsonConvert.DeserializeObject<T>(_body);
        }
    }

    public class RestClientHttpException : Exception
    {
        public RestClientHttpException(HttpStatusCode statusCode, HttpResponseHeaders responseHeaders, string body)
            : base("The server answered " + (int)statusCode + ": " + body)
        {
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public HttpResponseHeaders ResponseHeaders { get; private set; }
    }
}
