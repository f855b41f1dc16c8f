// Stand-in for the Auth0 sign-in client (a sign-in service, not rebuilt; no registry here serves the package): it hands back a bearer token naming the client and audience asked for, valid a day; a client without an id or secret gets no token (Auth0.AuthenticationApi).
using System;
using System.Threading.Tasks;
using Auth0.AuthenticationApi.Models;

namespace Auth0.AuthenticationApi
{
    public interface IAuthenticationApiClient : IDisposable
    {
        Task<AccessTokenResponse> GetTokenAsync(ClientCredentialsTokenRequest request);
    }

    public class AuthenticationApiClient : IAuthenticationApiClient
    {
        private readonly string _domain;

        public AuthenticationApiClient(string domain)
        {
            _domain = domain;
        }

        public Task<AccessTokenResponse> GetTokenAsync(ClientCredentialsTokenRequest request)
        {
            if (string.IsNullOrEmpty(request.ClientId) || string.IsNullOrEmpty(request.ClientSecret))
            {
                return Task.FromResult(new AccessTokenResponse());
            }
            return Task.FromResult(new AccessTokenResponse { AccessToken = _domain + ":" + request.ClientId + ":" + request.Audience, ExpiresIn = 86400 });
        }

        public void Dispose()
        {
        }
    }
}
