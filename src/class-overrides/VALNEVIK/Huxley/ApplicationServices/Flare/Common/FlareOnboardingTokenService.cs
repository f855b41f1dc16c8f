/*
 * Gets a client-credentials access token from the configured identity domain and caches it in
 * memory until ten minutes before it expires. A cached, unexpired token is returned without
 * locking. Otherwise callers pass one at a time through a semaphore into a loop of up to three
 * attempts spaced one second apart. When every attempt fails, the last stored token is returned,
 * which is an empty string if none was ever obtained; the API client then skips the call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Auth0.AuthenticationApi;
using Auth0.AuthenticationApi.Models;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.ApplicationServices.Flare.Common
{
    public class FlareOnboardingTokenService : IFlareOnboardingTokenService
    {
        /// <summary>
        /// An ExpiresIn of 3600 keeps the token for 3000 seconds, while an ExpiresIn of 600 or less
        /// makes it stale at once.
        /// </summary>
        private const int TokenExpiryBufferSeconds = 600; // 10 minutes buffer
        private const int MaxRetryAttempts = 3;
        private const int RetryDelayMilliseconds = 1000;

        private readonly ILogger _logger;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _audience;
        private readonly string _authDomain;
        /// <summary>
        /// Starts at DateTime.MinValue while _accessToken starts empty, so the first call always
        /// goes to the identity endpoint.
        /// </summary>
        private DateTime _expiresAtUtc;
        /// <summary>
        /// Allows one token retrieval at a time within this instance.
        /// </summary>
        private readonly SemaphoreSlim _semaphore 
            = new SemaphoreSlim(1, 1);
        private string _accessToken = string.Empty;
        public FlareOnboardingTokenService(string clientId, string clientSecret, string audience, string authDomain)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _clientId = clientId;
            _clientSecret = clientSecret;
            _audience = audience;
            _authDomain = authDomain;
        }

        public async Task<string> GetAccessTokenAsync(string correlationId)
        {
            // Read outside the semaphore; both fields are written only inside it, in
            // RetrieveTokenWithRetryAsync.
            if (!string.IsNullOrWhiteSpace(_accessToken)
                && DateTime.UtcNow < _expiresAtUtc)
            {
                _logger.Information(
                    "CorrelationId: {0} - returning the unexpired flare token",
                    correlationId);
                return _accessToken;
            }
            await _semaphore.WaitAsync();

            try
            {
                return await RetrieveTokenWithRetryAsync(correlationId);
            }
            finally
            {
                // Released in finally so a thrown exception cannot leave later callers blocked.
                _semaphore.Release();
            }
        }

        private async Task<string> RetrieveTokenWithRetryAsync(string correlationId)
        {
            var retryAttempt = 0;

            // With every attempt failing the sequence is attempt 1, wait 1000 ms, attempt 2, wait
            // 1000 ms, attempt 3, then no wait and the error log, so at most two delays.
            while (retryAttempt < MaxRetryAttempts)
            {
                retryAttempt++;

                var tokenResponse = await TryGetTokenAsync(correlationId, retryAttempt);
                if (tokenResponse?.AccessToken != null)
                {
                    _accessToken = tokenResponse.AccessToken;
                    // Expiry is counted from when the response arrived here, not from when the
                    // token was issued.
                    _expiresAtUtc = DateTime.UtcNow.AddSeconds(tokenResponse.ExpiresIn - TokenExpiryBufferSeconds);
                    
                    _logger.Information(
                        "CorrelationId: {0} - Successfully retrieved flare access token from VALNEVIK ID on attempt {1}",
                        correlationId, retryAttempt);
                    
                    return _accessToken;
                }

                if (retryAttempt < MaxRetryAttempts)
                {
                    _logger.Information(
                        "CorrelationId: {0} - Waiting {1}ms before retry attempt {2}",
                        correlationId, RetryDelayMilliseconds, retryAttempt + 1);
                    
                    await Task.Delay(RetryDelayMilliseconds);
                }
            }

            _logger.Error(
                "CorrelationId: {0} - All {1} attempts to retrieve flare access token failed, returning existing token",
                correlationId, MaxRetryAttempts);

            // This may be an expired token from an earlier success or the initial empty string.
            return _accessToken;
        }

        private async Task<AccessTokenResponse> TryGetTokenAsync(string correlationId, int attempt)
        {
            try
            {
                _logger.Information(
                    "CorrelationId: {0} - Attempting to retrieve flare access token (attempt {1} of {2})",
                    correlationId, attempt, MaxRetryAttempts);

                // A new client is created and disposed for each attempt.
                using var authClient = new AuthenticationApiClient(_authDomain);

                var tokenResponse = await authClient.GetTokenAsync(new ClientCredentialsTokenRequest
                {
                    ClientId = _clientId,
                    ClientSecret = _clientSecret,
                    Audience = _audience
                });

                // Null or empty tokens become null, as do the exceptions caught below, so the
                // retry loop sees one failure signal.
                if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.AccessToken))
                {
                    _logger.Warning(
                        "CorrelationId: {0} - Flare token response was null or empty from VALNEVIK ID on attempt {1} of {2}",
                        correlationId, attempt, MaxRetryAttempts);
                    return null;
                }

                return tokenResponse;
            }
            catch (Exception ex)
            {
                _logger.LogException(
                    LogLevel.Error,
                    $"CorrelationId: {correlationId} - Failed to retrieve flare access token from VALNEVIK ID on attempt {attempt} of {MaxRetryAttempts}",
                    ex);
                return null;
            }
        }
    }
}
