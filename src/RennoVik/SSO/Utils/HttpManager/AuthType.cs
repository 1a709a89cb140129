/*
 * Two authentication modes, in a header or through an endpoint, numbered 1 and 2.
 */
namespace RennoVik.SSO.Utils.HttpManager;

public enum AuthType
{
    InHeader = 1,
    Endpoint = 2
}
