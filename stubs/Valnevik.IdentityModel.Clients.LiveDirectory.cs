// Stand-in for the maker's sign-in client (a sign-in service, not rebuilt): it hands back a bearer token naming the client and resource asked for; a client without an id or secret gets none (Valnevik.IdentityModel.Clients.LiveDirectory).

namespace Valnevik.IdentityModel.Clients.LiveDirectory
{
    public interface IAuthenticationContext
    {
        AuthenticationResult AcquireToken(ClientCredential clientCredential, string resource, UserAssertion userAssertion);
    }

    public class AuthenticationContext : IAuthenticationContext
    {
        private readonly string _authority;

        public AuthenticationContext(string authority)
        {
            _authority = authority;
        }

        public AuthenticationResult AcquireToken(ClientCredential clientCredential, string resource, UserAssertion userAssertion)
        {
            if (string.IsNullOrEmpty(clientCredential.ClientId) || string.IsNullOrEmpty(clientCredential.ClientSecret))
            {
                return new AuthenticationResult();
            }
            return new AuthenticationResult { AccessToken = _authority + ":" + clientCredential.ClientId + ":" + resource };
        }
    }

    public class ClientCredential
    {
        public ClientCredential(string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
    }

    public class UserAssertion
    {
        public UserAssertion(string assertion, string assertionType)
        {
        }
    }

    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
    }
}
