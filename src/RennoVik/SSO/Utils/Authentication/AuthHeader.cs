/*
 * Authentication settings of the in-header kind, naming the header that carries the key.
 */
using RennoVik.SSO.Utils.Abstractions;
using RennoVik.SSO.Utils.HttpManager;

namespace RennoVik.SSO.Utils.Authentication
{
    public class AuthHeader : AuthBase
    {
        public string HeaderName { get; set; }
        public override AuthType AuthType => AuthType.InHeader;
    }
}
