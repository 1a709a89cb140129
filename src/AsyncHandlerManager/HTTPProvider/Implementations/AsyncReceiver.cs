/*
 * An authorization filter attribute that rejects a request with 403 unless some registered
 * AsyncReceiverOptions has both the attribute's scope and the key sent in the X-API-KEY header.
 */
using AsyncHandlerManager.HTTPProvider.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace AsyncHandlerManager.HTTPProvider.Implementations;
[Authorize]
public class AsyncReceiver : Attribute, IAuthorizationFilter
{
    private readonly string scope;

    public AsyncReceiver(string scope)
    {
        this.scope = scope;
    }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        // The header name is matched ignoring case. A missing header gives null, and a header with
        // more than one value makes SingleOrDefault throw.
        var key = context.HttpContext.Request.Headers?.FirstOrDefault(h => h.Key.Equals("X-API-KEY", StringComparison.InvariantCultureIgnoreCase)).Value.SingleOrDefault();

        // Both scope and key are compared ignoring case; with no options registered, every request
        // is forbidden.
        if (!context.HttpContext.RequestServices.GetServices<AsyncReceiverOptions>().Any(option => string.Equals(option.Scope, scope, StringComparison.InvariantCultureIgnoreCase)
                                                        && key is not null && string.Equals(key, option.Key, StringComparison.InvariantCultureIgnoreCase)))
        {
            context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
        }

    }
}
