/*
 * Sends authenticated JSON GET, POST and PUT calls to the onboarding service whose base URL comes
 * from the company file's configuration. Each public call first gets a bearer token from the token
 * service and builds a header-filling action. It then starts the request on the REST client,
 * blocks for up to 20 seconds and deserializes the body. PerformAction wraps that work, so
 * timeouts, exceptions and null results come back as the caller's default value, with the outcome
 * and elapsed time logged. The token service and REST client are created once per instance, so the
 * token cache lasts as long as this client.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.RestClient;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.ApplicationServices.Flare.Common
{
    public class FlareOnboardingApiClient : IFlareOnboardingApiClient
    {
        private readonly IHttpRestClient _flareHttpClient;
        private readonly ILogger _logger;
        private readonly IFlareOnboardingTokenService _flareTokenService;

        /// <summary>
        /// Both collaborators are built from the same configuration; a new instance means a fresh
        /// token cache and a fresh first token request.
        /// </summary>
        public FlareOnboardingApiClient(ICompanyFile companyFile)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _flareHttpClient = CreateFlareRestHttpClient(companyFile);
            _flareTokenService = CreateFlareTokenService(companyFile);
        }

        public TResponse Get<TResponse>(string url, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue = default)
        {
            // An empty token means retrieval failed and no earlier token was cached, so no request
            // is sent and defaultValue is returned without the timing log.
            var accessToken = GetAccessToken(correlationId);
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                _logger.Warning(logMessage + " call not proceeding further: access token is empty.");
                return defaultValue;
            }

            return PerformAction(_logger, () =>
                {
                    var headerAction = GenerateRequestHeaders(userToken, userId, correlationId, accessToken);

                    // The REST client applies the header action to the outgoing request; the
                    // returned task is waited on synchronously inside the lambda, so a timeout
                    // throws into PerformAction.
                    var task = _flareHttpClient.Get(url, headerAction);
                    return WaitForResponseAndDeserializeAsJson<TResponse>(_logger, task, TimeSpan.FromSeconds(20), accessToken, logMessage);
                }, 
                logMessage,
                defaultValue);
        }
        
        public TResponse Post<TRequest, TResponse>(string url, TRequest body, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue)
            where TRequest : class
        {
            // Same token guard as Get; Post differs in sending the body as JSON with a
            // Content-Type header.
            var accessToken = GetAccessToken(correlationId);
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                _logger.Warning(logMessage + " call not proceeding further: access token is empty.");
                return defaultValue;
            }

            return PerformAction(_logger, 
                () =>
                {
                    var headerAction = GenerateRequestHeaders(userToken, userId, correlationId, accessToken, true);

                    var task = _flareHttpClient.PostJson(url, body, headerAction);
                    return WaitForResponseAndDeserializeAsJson<TResponse>(_logger, task, TimeSpan.FromSeconds(20), accessToken, logMessage);
                }, 
                logMessage,
                defaultValue);
        }
        
        public TResponse Put<TRequest, TResponse>(string url, TRequest body, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue)
            where TRequest : class
        {
            var accessToken = GetAccessToken(correlationId);
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                _logger.Warning(logMessage + " call not proceeding further: access token is empty.");
                return defaultValue;
            }

            return PerformAction(_logger, 
                () =>
                {
                    var headerAction = GenerateRequestHeaders(userToken, userId, correlationId, accessToken, true);
                    var task = _flareHttpClient.PutJson(url, body, headerAction);
                    return WaitForResponseAndDeserializeAsJson<TResponse>(_logger, task, TimeSpan.FromSeconds(20), accessToken, logMessage);
                },
                logMessage, 
                defaultValue);
        }

        private string GetAccessToken(string correlationId)
        {
            // Blocks the calling thread on the async token call, which can take more than two
            // seconds when every retry attempt fails.
            return _flareTokenService.GetAccessTokenAsync(correlationId).GetAwaiter().GetResult();
        }

        private HttpRestClient CreateFlareRestHttpClient(ICompanyFile companyFile)
        {
            var baseUrl = companyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl;
            // Every request asks for any JSON-based media type by default; per-call headers are
            // added on top by GenerateRequestHeaders.
            var defaultHeaders = new StringDictionary { { "Accept", "application/*+json" } };
            return new HttpRestClient(baseUrl, defaultHeaders);
        }

        private IFlareOnboardingTokenService CreateFlareTokenService(ICompanyFile companyFile)
        {
            var configSettings = companyFile.Application.ConfigurationSettings;
            return new FlareOnboardingTokenService(configSettings.HuxleyServerValnevikIdClientId,
                configSettings.HuxleyServerValnevikIdClientSecret, configSettings.FlareOnboardingServiceResourceId,
                configSettings.ValnevikIdDomain);
        }

        private Action<StringDictionary> GenerateRequestHeaders(string userToken, string userId, string correlationId,
            string accessToken, bool includeContentType = false)
        {
            // Headers are captured once and copied into the request each time the returned action
            // runs. StringDictionary stores keys in lower case, so "Authorization" is sent as
            // "authorization"; HTTP header names are case-insensitive.
            var headers = new StringDictionary
            {
                {"Authorization", $"Bearer {accessToken}"},
                {"x-myobapi-requestid", correlationId},
                {"x-myobapi-userid", userId},
                {"user-access-token", userToken},
                {"x-source-system", "ARL"}
            };

            // Only Post and Put pass true, since only they carry a JSON body.
            if (includeContentType)
            {
                headers.Add("Content-Type", "application/json");
            }

            return existingHeaders =>
            {
                foreach (DictionaryEntry item in headers)
                {
                    existingHeaders.Add(item.Key.ToString(), item.Value.ToString());
                }
            };
        }

        /// <summary>
        /// Returns defaultValue when the action throws or returns null, including an empty body for
        /// a reference-type TResponse. For value types the null check never fires, so an empty body
        /// yields default(T) rather than defaultValue.
        /// </summary>
        private static T PerformAction<T>(ILogger logger, Func<T> action, string callInfo, T defaultValue = default)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var response = action.Invoke();
                if (response == null)
                {
                    logger.Information(callInfo + " call returned null response.");
                    return defaultValue;
                }

                return response;
            }
            catch (Exception exception)
            {
                // Faults raised by Task.Wait arrive wrapped in an AggregateException before
                // GetInnermostException is applied for logging.
                logger.ErrorException(callInfo + " call failed.", exception.GetInnermostException());
                return defaultValue;
            }
            finally
            {
                stopwatch.Stop();
                // Runs on every path that enters the try, so success, null and failure all log
                // elapsed milliseconds.
                logger.Information(string.Format("{0} call Timetaken={1}", callInfo, stopwatch.ElapsedMilliseconds));
            }
        }

        private static TResource WaitForResponseAndDeserializeAsJson<TResource>(ILogger logger,
            Task<HttpResponseMessage> task, TimeSpan? timeout, string accessToken, string logMessage)
        {
            // All callers here pass 20 seconds; a null timeout would wait indefinitely.
            if (timeout.HasValue)
            {
                if (!task.Wait(timeout.Value))
                {
                    throw new TimeoutException(logMessage + " call timed out.");
                }
            }
            else
            {
                task.Wait();
            }

            // Rethrows any fault left on the task so PerformAction can log it and return the
            // default.
            if (task.IsFaulted && task.Exception != null)
            {
                throw task.Exception;
            }

            // Whatever the status code, a non-empty body is deserialized into TResource with
            // Json.NET; a missing or whitespace body yields default.
            var rawContent = task.Result?.Content?.ReadAsStringAsync()?.Result;

            return string.IsNullOrWhiteSpace(rawContent)
                ? default
                : JsonConvert.DeserializeObject<TResource>(rawContent);
        }
    }
}
