/*
 * HTTP verbs accepted by ICallManager.CallAsync: GET, POST and PUT, numbered from 0.
 */
namespace RennoVik.SSO.Utils.HttpManager.Enums;

public enum HttpMethod
{
    GET,
    POST,
    PUT
}
