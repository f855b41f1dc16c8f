namespace VALNEVIK.Huxley.ApplicationServices.Flare.Common
{
    /// <summary>
    /// Flare Onboarding Api client.
    /// </summary>
    public interface IFlareOnboardingApiClient
    {
        /// <summary>
        /// Gets a response from the url called with the passed method type.
        /// </summary>
        /// <typeparam name="TResponse">The response type.</typeparam>
        /// <param name="url">The url to get the response from.</param>
        /// <param name="userToken">The user token. If empty then won't be set in the header.</param>
        /// <param name="userId">The authenticated user's Id. If empty or null then won't be set in the header.</param>
        /// <param name="correlationId">The correlation Id.</param>
        /// <param name="logMessage">The log message.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The response from the url.</returns>
        TResponse Get<TResponse>(string url, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue = default);

        /// <summary>
        /// Gets a response from the url called with the passed method type.
        /// </summary>
        /// <typeparam name="TRequest">The body type.</typeparam>
        /// <typeparam name="TResponse">The response type expected from the uri.</typeparam>
        /// <param name="url">The url to get the response from.</param>
        /// <param name="body">The body of the request.</param>
        /// <param name="userToken">The user token. If empty then won't be set in the header.</param>
        /// <param name="userId">The authenticated user's Id. If empty or null then won't be set in the header.</param>
        /// <param name="correlationId">The correlation Id.</param>
        /// <param name="logMessage">The log message.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The response from the url.</returns>
        TResponse Post<TRequest, TResponse>(string url, TRequest body, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue = default)
            where TRequest : class;

        /// <summary>
        /// Gets a response from the url called with the passed method type.
        /// </summary>
        /// <typeparam name="TRequest">The body type.</typeparam>
        /// <typeparam name="TResponse">The response type expected from the uri.</typeparam>
        /// <param name="url">The url to get the response from.</param>
        /// <param name="body">The body of the request.</param>
        /// <param name="userToken">The user token. If empty then won't be set in the header.</param>
        /// <param name="userId">The authenticated user's Id. If empty or null then won't be set in the header.</param>
        /// <param name="correlationId">The correlation Id.</param>
        /// <param name="logMessage">The log message.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The response from the url.</returns>
        TResponse Put<TRequest, TResponse>(string url, TRequest body, string userToken, string userId, string correlationId, string logMessage, TResponse defaultValue = default)
            where TRequest : class;
    }
}
