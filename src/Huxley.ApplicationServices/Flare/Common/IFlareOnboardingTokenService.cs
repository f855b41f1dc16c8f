using System.Threading.Tasks;

namespace VALNEVIK.Huxley.ApplicationServices.Flare.Common
{
    /// <summary>
    /// A service to handle Flare onboarding tokens.
    /// </summary>
    public interface IFlareOnboardingTokenService
    {
        /// <summary>
        /// Gets the access token from auth0.
        /// </summary>
        /// <param name="correlationId">The logging correlation id identifier.</param>
        /// <returns>The <see cref="Task"/> result containing the auth0 access token.</returns>
        Task<string> GetAccessTokenAsync(string correlationId);
    }
}
