// Stand-in for the Auth0 sign-in client's messages (Auth0.AuthenticationApi.Models).
namespace Auth0.AuthenticationApi.Models
{
    public class ClientCredentialsTokenRequest
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Audience { get; set; }
    }

    /// <summary>
    /// This stub's response holds only the access token and its lifetime in seconds; the Auth0
    /// library's response also carries the token type and the ID and refresh tokens.
    /// </summary>
    public class AccessTokenResponse
    {
        public string AccessToken { get; set; }
        public int ExpiresIn { get; set; }
    }
}
