/*
 * Names the request or response parts, URL or path that an exclusion targets; None is 0.
 */
namespace LoggingMiddleware.Enums
{
    public enum ExcludeParam
    {
        None,
        RequestHeader,
        ResponseHeader,
        RequestBody,
        ResponseBody,
        Url,
        Path,
        RequestHeaderInUrl,
        ResponseHeaderInUrl,
        RequestBodyInUrl,
        ResponseBodyInUrl
    }
}
