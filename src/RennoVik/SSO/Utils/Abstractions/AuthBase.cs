/*
 * Base for authentication settings: a key plus its mechanism kind.
 */
using RennoVik.SSO.Utils.HttpManager;

namespace RennoVik.SSO.Utils.Abstractions
{
    public abstract class AuthBase
    {
        public string Key { get; set; }
        public abstract AuthType AuthType { get; }
    }
}
