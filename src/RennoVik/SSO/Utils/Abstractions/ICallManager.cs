/*
 * Declares a fluent HTTP call builder. The header, basic-auth and authentication setters return
 * ICallManager so that calls can be chained, and AuthenticateAsync runs asynchronously. CallAsync
 * then sends a typed input to an endpoint with the chosen method and returns a typed output.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RennoVik.SSO.Utils.Authentication;
using RennoVik.SSO.Utils.HttpManager.Enums;

namespace RennoVik.SSO.Utils.Abstractions;

public interface ICallManager
{
    ICallManager AddHeader(string key, string value);

    ICallManager BasicAuthorization(string userName, string password);

    ICallManager Authenticate(AuthHeader header);

    ICallManager Authenticate<TResponse>(AuthEndpoint authEndpoint, Expression<Func<TResponse, string>> conf);

    Task AuthenticateAsync(AuthBase auth , Expression<Func<AuthBase , string>> z);

    Task<TOut> CallAsync<TIn, TOut>(string endpoint, TIn input, RennoVik.SSO.Utils.HttpManager.Enums.HttpMethod method);
}
