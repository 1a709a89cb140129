/*
 * Authentication settings of the endpoint kind. They carry the URL, client and HTTP method
 * alongside the inherited key.
 */
using RennoVik.SSO.Utils.Abstractions;
using RennoVik.SSO.Utils.HttpManager;

namespace RennoVik.SSO.Utils.Authentication
{
    public class AuthEndpoint : AuthBase
    {
        public string AuthUrl { get; set; }
        public string Client { get; set; }

        public HttpManager.Enums.HttpMethod HttpMethod { get; set; }
        public override AuthType AuthType => AuthType.Endpoint;
    }
}
