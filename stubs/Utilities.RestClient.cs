// Stand-in for the product's REST client: a small working client over HttpClient and Json.NET (VALNEVIK.Huxley.Utilities.RestClient).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.Utilities.RestClient
{
    public static class RestClient
    {
        public interface IHttpRestClient : IDisposable
        {
            RestResponse PostJson(string path, object body);
        }
    }

    public class HttpRestClient : RestClient.IHttpRestClient
    {
        private readonly HttpClient _client;

        public HttpRestClient(string domain, StringDictionary headers)
        {
            _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(domain) };
            foreach (DictionaryEntry header in headers)
            {
                _client.DefaultRequestHeaders.TryAddWithoutValidation((string)header.Key, (string)header.Value);
            }
        }

        public RestResponse PostJson(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = _client.PostAsync(path.TrimStart('/'), content).GetAwaiter().GetResult();
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new RestClientHttpException(response.StatusCode, response.Headers, text);
            }
            return new RestResponse(text);
        }

        public void Dispose()
        {
            _client.Dispose();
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
