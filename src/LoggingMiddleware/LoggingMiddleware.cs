/*
 * Writes one structured Serilog entry per HTTP request after the rest of the pipeline has run. The
 * entry holds the method, headers, query string, bodies, status, elapsed time and caller details.
 * Invoke buffers and reads the request body, then swaps the response body for a memory stream so
 * the response can be read and copied back to the client. Both bodies, the headers and the query
 * go through the masking helpers, which apply the ExcludeData rules from LoggingMiddlewareOptions:
 * header and query rules match names, body rules are JSONPath expressions over a lower-cased copy
 * of the JSON, and the "InUrl" variants apply a rule only when the request path contains its Url.
 * Path rules suppress the entry entirely. An exception from the pipeline is logged at Error by an
 * exception filter and then propagates unchanged to earlier middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using LoggingMiddleware.Enums;
using LoggingMiddleware.Options;

namespace LoggingMiddleware
{
    internal class LoggingMiddleware
    {
        /// <summary>
        /// Shared by every request. Error entries go through LogForErrorContext, which derives a
        /// richer logger from this one.
        /// </summary>
        private static ILogger Log = Serilog.Log.ForContext<LoggingMiddleware>();
        /// <summary>
        /// Twelve named placeholders are filled by position, so the argument order in Invoke and
        /// LogException must follow this order. Elapsed is rendered with four decimals.
        /// </summary>
        private const string MessageTemplate = "HTTPDiag HTTP RequestMethod: {RequestMethod}, RequestHeaders: {RequestHeaders}, UserId: {UserId}, RequestPath: {RequestPath}, RequestQuery: {RequestQuery}, RemoteIpAddress: {RemoteIpAddress}, RequestBody: {Request}, StatusCode: {StatusCode}, Elapsed {Elapsed:0.0000}, Responsetime {ResponseTime}, ResponseHeaders: {ResponseHeaders}, ResponseData: {Response}";
        
        private readonly RequestDelegate _next;
        private readonly LoggingMiddlewareOptions options;

        /// <summary>
        /// Only these exact, case-sensitive header names are attached to error entries by
        /// LogForErrorContext, whatever the masking rules say.
        /// </summary>
        private static readonly HashSet<string> HeaderWhitelist = new HashSet<string> { "Content-Type", "Content-Length", "User-Agent" };

        /// <summary>
        /// next is required. options comes from UseLoggingMiddleware and holds the rule dictionary
        /// that every helper reads.
        /// </summary>
        public LoggingMiddleware(RequestDelegate next, LoggingMiddlewareOptions options)
        {
            _next = next ?? throw new ArgumentNullException(nameof(next));
            this.options = options;
        }

        /// <summary>
        /// Reads the request, runs the rest of the pipeline against a buffered response, filters
        /// everything through the ExcludeData rules, and writes a single entry unless a Path rule
        /// matches.
        /// </summary>
        public async Task Invoke(HttpContext httpContext)
        {
            if (httpContext == null)
            {
                throw new ArgumentNullException(nameof(httpContext));
            }
            // Taken before the request body is read, so Elapsed covers reading the body as well as
            // the downstream pipeline.
            long start = Stopwatch.GetTimestamp();
            try
            {
                var responseBody = string.Empty;
                var elapsedMs = 0.0;
                var statusCode = httpContext.Response?.StatusCode;
                var logLevel = statusCode > 499 ? LogEventLevel.Error : LogEventLevel.Information;
                var log = logLevel == LogEventLevel.Error ? LogForErrorContext(httpContext) : Log;
                // Read before the pipeline so the raw body is available for logging.
                // ReadRequestBodyAsync rewinds the stream, so later middleware still reads it from
                // the start.
                var requestBody = await ReadRequestBodyAsync(httpContext.Request);
                string requestPath = httpContext.Request.Path;

                DateTime responseTime;
                using (var swapStream = new MemoryStream())
                {
                    var originalResponseBody = httpContext.Response.Body;
                    httpContext.Response.Body = swapStream;

                    try
                    {
                        await _next(httpContext);
                    }
                    finally
                    {
                        // Restored even when the pipeline throws, so an error handler upstream can
                        // still write its response.
                        httpContext.Response.Body = originalResponseBody;
                    }

                    // The status is known only once the pipeline has run.
                    statusCode = httpContext.Response.StatusCode;
                    // A status of 500 or above, for example 503, gives Error and the
                    // whitelisted-header context. A status of 404 stays at Information.
                    logLevel = statusCode > 499 ? LogEventLevel.Error : LogEventLevel.Information;
                    log = logLevel == LogEventLevel.Error ? LogForErrorContext(httpContext) : Log;

                    elapsedMs = GetElapsedMilliseconds(start, Stopwatch.GetTimestamp());
                    swapStream.Seek(0, SeekOrigin.Begin);
                    // The reader starts at position 0 because of the seek above. A binary response
                    // is still decoded as text here.
                    responseBody = new StreamReader(swapStream).ReadToEnd();
                    responseTime = DateTime.UtcNow;

                    // Rewound again because ReadToEnd left the position at the end, and the copy
                    // below would otherwise send nothing.
                    swapStream.Seek(0, SeekOrigin.Begin);
                    await swapStream.CopyToAsync(originalResponseBody);
                    httpContext.Response.Body = originalResponseBody;
                }

                var requestBodyLog = string.Empty;
                var responseBodyLog = string.Empty;
                // The general header and query rules run first, on the raw request and response.
                var requestHeaders = ExtractFromRequestHeaders(httpContext, options.ExcludeData);
                var responseHeaders = ExtractFromResponseHeaders(httpContext, options.ExcludeData);
                var urlQuery = ExtractFromUrl(httpContext, options.ExcludeData);
                // True when the path contains any Path rule value. The bodies then stay empty
                // strings and are never parsed.
                var isFilePath = ExtractFilePath(requestPath, options.ExcludeData);
                if (!isFilePath)
                {
                    requestBodyLog = ExtractFromRequestBody(requestBody, options.ExcludeData);
                    responseBodyLog = ExtractFromResponseBody(responseBody, options.ExcludeData);
                }
                // URL-scoped body rules run on the output of the general body rules, so both sets
                // of rules apply.
                requestBodyLog = ExtractFromUrlRequestBody(requestPath, requestBodyLog, options.ExcludeData);
                responseBodyLog = ExtractFromUrlResponseBody(requestPath, responseBodyLog, options.ExcludeData);
                // A URL-scoped header result is rebuilt from the raw headers and replaces the
                // general result rather than adding to it. Null means no rule matched, so the
                // general result is kept.
                requestHeaders = ExtractFromUrlRequestHeader(httpContext, options.ExcludeData) ?? requestHeaders;
                responseHeaders = ExtractFromUrlResponseHeader(httpContext, options.ExcludeData) ?? responseHeaders;

                // CheckForSkip uses the same Path rules as ExtractFilePath. When they match,
                // nothing at all is written for the request.
                var skipLog = CheckForSkip(options, requestPath);
                if (!skipLog)
                {
                    // The arguments follow MessageTemplate in order. Headers are flattened by
                    // ParseKeys, the query is rebuilt by ConstructQueryString, and the remote
                    // address is mapped to IPv4 text, or null when there is no address.
                    log.Write(logLevel,
                              MessageTemplate,
                              httpContext.Request.Method,
                              ParseKeys(requestHeaders),
                              httpContext.User?.Claims?.SingleOrDefault(x => x.Type == "userId")?.Value,
                              requestPath,
                              ConstructQueryString(urlQuery),
                              httpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString(),
                              requestBodyLog,
                              statusCode,
                              elapsedMs,
                              responseTime,
                              ParseKeys(responseHeaders),
                              responseBodyLog
                    );
                }
            }
            catch (Exception ex) when (LogException(httpContext, GetElapsedMilliseconds(start, Stopwatch.GetTimestamp()), ex))
            {
                // Never caught, because `LogException()` returns false.
            }
        }

        /// <summary>
        /// Extract From the Url Path the Request Body Values
        /// </summary>
        /// <param name="requestPath">Url Path</param>
        /// <param name="requestBody">Request Body Content to filter</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static string ExtractFromUrlRequestBody(string requestPath, string requestBody,
                                                                Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // Matching is a case-insensitive substring test on the path. A rule whose Url is null
            // compares against an empty string, so it matches every non-blank path.
            if (!string.IsNullOrWhiteSpace(requestPath) && excludeData.ContainsKey(ExcludeParam.RequestBodyInUrl))
            {
                // Only the first rule whose Url appears in the path is used. Later rules for the
                // same path are ignored.
                var urlData = excludeData[ExcludeParam.RequestBodyInUrl].FirstOrDefault(mo => requestPath.ToLower().Contains(mo.Url?.ToLower() ?? string.Empty));
                if (urlData != null)
                {
                    // The single rule is wrapped under ExcludeParam.RequestBody so the general
                    // body filter can apply it unchanged.
                    return ExtractFromRequestBody(requestBody, new Dictionary<ExcludeParam, List<ValueMaskOption>> { { ExcludeParam.RequestBody, new List<ValueMaskOption> { urlData } } });
                }
            }
            return requestBody;
        }

        /// <summary>
        /// Extract From the Url Path the Response Body Values
        /// </summary>
        /// <param name="requestPath">Url Path</param>
        /// <param name="responseBody">Response Body Content to filter</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static string ExtractFromUrlResponseBody(string requestPath, string responseBody,
                                                        Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // Same rules as ExtractFromUrlRequestBody, but the rule is taken from
            // ResponseBodyInUrl.
            if (!string.IsNullOrWhiteSpace(requestPath) && excludeData.ContainsKey(ExcludeParam.ResponseBodyInUrl))
            {
                var urlData = excludeData[ExcludeParam.ResponseBodyInUrl].FirstOrDefault(mo => requestPath.ToLower().Contains(mo.Url?.ToLower() ?? string.Empty));
                if (urlData != null)
                {
                    // The rule is re-keyed as ResponseBody because ExtractFromResponseBody looks
                    // only at that key.
                    return ExtractFromResponseBody(responseBody, new Dictionary<ExcludeParam, List<ValueMaskOption>> { { ExcludeParam.ResponseBody, new List<ValueMaskOption> { urlData } } });
                }
            }
            return responseBody;
        }

        /// <summary>
        /// Extract From the Url Path the Request Header Values
        /// </summary>
        /// <param name="httpContext">Http Request</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static HeaderDictionary? ExtractFromUrlRequestHeader(HttpContext httpContext,
                                                                Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // The path comes straight from the context here, so an empty path matches only a rule
            // whose Url is null or empty.
            if (excludeData.ContainsKey(ExcludeParam.RequestHeaderInUrl))
            {
                var urlData = excludeData[ExcludeParam.RequestHeaderInUrl].FirstOrDefault(mo => httpContext.Request.Path.ToString().ToLower().Contains(mo.Url?.ToLower() ?? string.Empty));
                if (urlData != null)
                {
                    // Builds a fresh header set from the request using only this one rule.
                    return ExtractFromRequestHeaders(httpContext, new Dictionary<ExcludeParam, List<ValueMaskOption>> { { ExcludeParam.RequestHeader, new List<ValueMaskOption> { urlData } } });
                }
            }
            // Null signals "no URL rule applied" to the ?? in Invoke.
            return null;
        }

        /// <summary>
        /// Extract From the Url Path the Response Header Values
        /// </summary>
        /// <param name="httpContext">Http Request</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static HeaderDictionary? ExtractFromUrlResponseHeader(HttpContext httpContext,
                                                                Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            if (excludeData.ContainsKey(ExcludeParam.ResponseHeaderInUrl))
            {
                // The request path, not a response property, decides which response-header rule
                // applies.
                var urlData = excludeData[ExcludeParam.ResponseHeaderInUrl].FirstOrDefault(mo => httpContext.Request.Path.ToString().ToLower().Contains(mo.Url?.ToLower() ?? string.Empty));
                if (urlData != null)
                {
                    return ExtractFromResponseHeaders(httpContext, new Dictionary<ExcludeParam, List<ValueMaskOption>> { { ExcludeParam.ResponseHeader, new List<ValueMaskOption> { urlData } } });
                }
            }
            return null;
        }

        /// <summary>
        /// Check if the service is within a path to not log
        /// </summary>
        /// <param name="requestPath">Url Path</param>
        /// <returns>True if the url path matches</returns>
        private static bool CheckForSkip(LoggingMiddlewareOptions options, string requestPath)
        {
            // Skips the entry when the path contains any Path rule value, ignoring case. For
            // example, a value of "/health" also matches "/api/health/live".
            if (options.ExcludeData.ContainsKey(ExcludeParam.Path))
            {
                foreach (var value in options.ExcludeData[ExcludeParam.Path])
                {
                    // value.Value must be non-null, since it is lowered here.
                    if (requestPath.ToLower().Contains(value.Value.ToLower()))
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Check if path is related to a file to avoid logging request and response body
        /// </summary>
        /// <param name="requestPath">Url Path</param>
        /// <param name="excludeData">Data to be filtered</param>
        public static bool ExtractFilePath(string requestPath, 
                                        Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // False when no Path rules exist or the path is empty, so the bodies are filtered and
            // logged as usual.
            if (!excludeData.ContainsKey(ExcludeParam.Path) || string.IsNullOrEmpty(requestPath))
            {
                return false;
            }

            // Uses the same substring test as CheckForSkip.
            var filePath = excludeData[ExcludeParam.Path].FirstOrDefault(x => requestPath.ToLower().Contains(x.Value.ToLower()));

            if (filePath != null)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Exyract Request Header Values
        /// </summary>
        /// <param name="excludeData">Data to be filtered</param>
        private static HeaderDictionary ExtractFromRequestHeaders(HttpContext httpContext, 
                                                                Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // A header name matches case-insensitively against the first rule with that name.
            // Replace stores the mask. Remove leaves the header out entirely. Unmatched headers
            // are copied as they are.
            var headers = new HeaderDictionary();
            // A copy of the headers is iterated. Every header not removed is added once to the new
            // dictionary.
            httpContext.Request.Headers.ToList().ForEach(h =>
            {
                ValueMaskOption? opts;
                // The assignment to opts happens inside the condition, so it is set only when a
                // RequestHeader rule list exists and one of its values equals the header name,
                // ignoring case.
                if (excludeData.ContainsKey(ExcludeParam.RequestHeader) && (opts = excludeData[ExcludeParam.RequestHeader].FirstOrDefault(x => x.Value.ToLower() == h.Key.ToLower())) != null)
                {
                    if (opts.ExcludeAction == ExcludeAction.Replace)
                    {
                        // For example, a rule ("Authorization", Replace, "xxx") logs
                        // "Authorization = xxx" in place of the token.
                        headers.Add(h.Key, opts.Mask); 
                    }
                        
                }
                else
                {
                    headers.Add(h.Key, h.Value);
                }
            }
            );

            return headers;
        }

        /// <summary>
        /// Exyract Response Header values
        /// </summary>
        /// <param name="httpContext">Http Request</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static HeaderDictionary ExtractFromResponseHeaders(HttpContext httpContext, 
                                                                Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            var headers = new HeaderDictionary();
            // Mirrors ExtractFromRequestHeaders but reads the response headers and the
            // ResponseHeader rules.
            httpContext.Response.Headers.ToList().ForEach(h =>
            {
                ValueMaskOption? opts;
                if (excludeData.ContainsKey(ExcludeParam.ResponseHeader) && (opts = excludeData[ExcludeParam.ResponseHeader].FirstOrDefault(x => x.Value.ToLower() == h.Key.ToLower())) != null)
                {
                    // An ExcludeAction other than Replace adds nothing, so the header is left out
                    // of the log.
                    if (opts.ExcludeAction == ExcludeAction.Replace)
                    {
                        headers.Add(h.Key, opts.Mask);
                    }
                }
                else
                {
                    headers.Add(h.Key, h.Value);
                }
            }
            );

            return headers;
        }

        /// <summary>
        /// Extract url values
        /// </summary>
        /// <param name="httpContext">Http Request</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static NameValueCollection ExtractFromUrl(HttpContext httpContext, 
                                                            Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            var result = new NameValueCollection();
            // ParseQueryString gathers repeated keys into one comma-joined value. A parameter
            // without "=" gets a null key, which the ?. below handles.
            var nameValueCollection = HttpUtility.ParseQueryString(httpContext.Request.QueryString.ToString());

            foreach (string key in nameValueCollection)
            {
                ValueMaskOption? opts;
                // A rule matches a parameter name case-insensitively. For example, rule ("token",
                // Replace, "xxx") on "?token=abc&page=2" yields token=xxx and page=2.
                if (excludeData.ContainsKey(ExcludeParam.Url) && (opts = excludeData[ExcludeParam.Url].FirstOrDefault(x => x.Value.ToLower() == key?.ToLower())) != null)
                {
                    if (opts.ExcludeAction == ExcludeAction.Replace)
                    {
                        // Only Replace adds the parameter back. Any other action drops it from the
                        // logged query.
                        result.Add(key, opts.Mask);
                    }
                }
                else
                {
                    result.Add(key, nameValueCollection[key]);
                }

            }
            return result;
        }

        /// <summary>
        /// Extract Request Body values
        /// </summary>
        /// <param name="body">Body to be filtered</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static string ExtractFromRequestBody(string? body, 
                                                    Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            // Stays null unless parsing succeeds. Null means "return the body as received" at the
            // end.
            JObject? jsonObject = null;

            // Only a JSON object body is filtered. Arrays, form data, plain text or a parse error
            // leave the body unchanged. If masking fails after parsing, the body is logged empty,
            // so no partly masked value reaches the log.
            if (excludeData.ContainsKey(ExcludeParam.RequestBody) && !string.IsNullOrEmpty(body))
            {
                try
                {
                    // Throws on anything that is not a JSON object, including a top-level array.
                    // The catch below then keeps the original text.
                    jsonObject = JObject.Parse(body);
                    // Property names are lowered so that the lowered JSONPath rule values below
                    // match regardless of the casing the client sent.
                    ChangePropertiesToLowerCase(jsonObject);
                    
                    excludeData[ExcludeParam.RequestBody].ForEach((ValueMaskOption value) =>
                    {
                        // The rule value is a JSONPath expression. For example, "$..password"
                        // masks every "password" property at any depth, and "user.password" masks
                        // only that nested one.
                        var tokens = jsonObject.SelectTokens(value.Value.ToLower());
                        foreach (var token in tokens)
                        {
                            if(value.ExcludeAction == ExcludeAction.Replace)
                            {
                                // value.Mask is converted to a JSON string token. With a null
                                // mask, the value becomes JSON null.
                                token.Replace(value.Mask);
                            }
                            else if(value.ExcludeAction == ExcludeAction.Remove)
                            {
                                // Remove keeps the key and sets its value to null. It does not
                                // remove the property.
                                token.Replace(JValue.CreateNull());
                            }
                        }
                    });
                }
                catch (Exception)
                {
                    // jsonObject is non-null only when the failure came after parsing, in the
                    // masking or lower-casing step.
                    if (jsonObject != null)
                        return string.Empty;
                }
            }

            // A filtered body is re-serialized, so whitespace is dropped and property names come
            // out lower-cased.
            return jsonObject == null ? body : JsonConvert.SerializeObject(jsonObject);
        }

        /// <summary>
        /// Extract Response Body values
        /// </summary>
        /// <param name="body">Body to be filtered</param>
        /// <param name="excludeData">Data to be filtered</param>
        private static string? ExtractFromResponseBody(string? body, 
                                                    Dictionary<ExcludeParam, List<ValueMaskOption>> excludeData)
        {
            JObject? jsonObject = null;

            // No ResponseBody rules, an empty body, or a non-object body all return the text
            // unchanged.
            if (excludeData.ContainsKey(ExcludeParam.ResponseBody) && !string.IsNullOrEmpty(body))
            {
                try
                {
                    jsonObject = JObject.Parse(body);
                    ChangePropertiesToLowerCase(jsonObject);
                    
                    excludeData[ExcludeParam.ResponseBody].ForEach((ValueMaskOption value) =>
                    {
                        var tokens = jsonObject.SelectTokens(value.Value.ToLower());
                        foreach (var token in tokens)
                        {
                            if (value.ExcludeAction == ExcludeAction.Replace)
                            {
                                token.Replace(value.Mask);
                            }
                            else if (value.ExcludeAction == ExcludeAction.Remove)
                            {
                                token.Replace(JValue.CreateNull());
                            }
                        }
                    });
                }
                catch (Exception)
                {
                    // A failure after parsing returns an empty string instead of a partly masked
                    // body.
                    if (jsonObject != null)
                        return string.Empty;
                }
            }
            return jsonObject == null ? body : JsonConvert.SerializeObject(jsonObject);
        }
        
        /// <summary>
        /// Update JSON Properties to Lower Case
        /// </summary>
        /// <param name="jsonObject">JSON Object to be updated</param>
        private static void ChangePropertiesToLowerCase(JObject jsonObject)
        {
            // A snapshot list is taken because Replace changes the property collection during the
            // loop.
            foreach (JProperty property in jsonObject.Properties().ToList())
            {
                // Recursion goes only into nested objects. Objects inside arrays keep their
                // original names, so lowered rule paths do not match them.
                if (property.Value.Type == JTokenType.Object)
                {
                    // Children are lowered before the parent property is rebuilt, and the rebuilt
                    // property carries the same, already updated value.
                    ChangePropertiesToLowerCase((JObject)property.Value);
                }

                property.Replace(new JProperty(property.Name.ToLower(), property.Value));
            }
        }

        /// <summary>
        /// Read Request Body
        /// </summary>
        /// <param name="request">Http Request</param>
        private async Task<string> ReadRequestBodyAsync(HttpRequest request)
        {
            // Buffering lets the body be read here and again by later middleware after the rewind
            // below.
            request.EnableBuffering();
            // Without a Content-Length header this is 0. The loop below then never runs, and the
            // body is logged as an empty string.
            var expectedLength = request.ContentLength ?? 0;
            string requestBody;
            using (var content = new MemoryStream())
            {
                // Chunks are at most 81920 bytes. For example, a Content-Length of 200000 is read
                // as 81920, 81920 and 36160 bytes.
                var buffer = new byte[(int)Math.Min(81920, Math.Max(expectedLength, 0))];
                long totalRead = 0;
                while (totalRead < expectedLength)
                {
                    var toRead = (int)Math.Min(buffer.Length, expectedLength - totalRead);
                    var read = await request.Body.ReadAsync(buffer, 0, toRead);
                    // A zero-byte read means the stream ended before Content-Length was reached.
                    // Whatever arrived is kept.
                    if (read == 0)
                        break;
                    content.Write(buffer, 0, read);
                    totalRead += read;
                }
                // GetBuffer avoids a copy. Only the first Length bytes are valid and decoded as
                // UTF-8.
                requestBody = Encoding.UTF8.GetString(content.GetBuffer(), 0, (int)content.Length);
            }
            // Rewinds to the start so the next reader sees the whole body.
            request.Body.Seek(0, SeekOrigin.Begin);
            return requestBody;
        }

        /// <summary>
        /// Runs inside the exception filter while the failing call stack is still in place. It
        /// writes an Error entry with the exception attached, filling only the first nine template
        /// values.
        /// </summary>
        private static bool LogException(HttpContext httpContext, double elapsedMs, Exception ex)
        {
            LogForErrorContext(httpContext)
                .Error(ex,
                        MessageTemplate,
                        httpContext.Request.Method,
                        string.Empty,
                        0,
                        GetPath(httpContext),
                        string.Empty,
                        string.Empty,
                        httpContext.Request.Body,
                        httpContext.Response?.StatusCode,
                        elapsedMs
                );
            // False leaves the exception uncaught, so it continues to middleware registered
            // earlier.
            return false;
        }

        private static ILogger LogForErrorContext(HttpContext httpContext)
        {
            var request = httpContext.Request;

            // Adds the whitelisted request headers, the host and the protocol as structured
            // properties to a logger derived from the shared Log.
            return Log
                .ForContext("RequestHeaders", request.Headers.Where(h => HeaderWhitelist.Contains(h.Key)).ToDictionary(h => h.Key, h => h.Value.ToString()), destructureObjects: true)
                .ForContext("RequestHost", request.Host)
                .ForContext("RequestProtocol", request.Protocol);
        }

        private static double GetElapsedMilliseconds(long start, long stop)
        {
            // Converts Stopwatch ticks to milliseconds. For example, with a Frequency of
            // 10,000,000, a difference of 25,000,000 ticks gives 2500.0 ms.
            return (stop - start) * 1000 / (double)Stopwatch.Frequency;
        }

        private static string GetPath(HttpContext httpContext)
        {
            // RawTarget is the request target as the server received it, including the query
            // string, when that feature is present. Otherwise the decoded Path is used.
            return httpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpRequestFeature>()?.RawTarget
                ?? httpContext.Request.Path.ToString();
        }

        /// <summary>
        /// Joins the pairs as key=value separated by "&amp;". Values are URL-encoded but keys are
        /// not. For example, {page:"2", q:"a b"} gives "page=2&amp;q=a+b".
        /// </summary>
        public static string ConstructQueryString(NameValueCollection parameters)
        {
            var stringBuilder = new StringBuilder();
            foreach (string parameter in parameters)
            {
                stringBuilder.Append(parameter + "=" + HttpUtility.UrlEncode(parameters.Get(parameter)) + "&");
            }

            // Drops the trailing "&". An empty collection returns "".
            if (stringBuilder.Length > 0)
                return stringBuilder.ToString(0, stringBuilder.Length - 1);

            return string.Empty;
        }

        public static void SetHeaders(ILogger logger, HeaderDictionary headers)
        {
            logger.ForContext("RequestHeaders", headers, destructureObjects: true);
        }

        private static string ParseKeys(IEnumerable<KeyValuePair<string, StringValues>> values)
        {
            var stringBuilder = new StringBuilder();
            foreach (var header in values)
            {
                stringBuilder.Append(header.Key + " = " + string.Join(", ", header.Value.ToArray()));
                stringBuilder.Append(" ");
            }
            return stringBuilder.ToString();
        }
    }

    public static class LoggingMiddlewareExtensions
    {
        /// <summary>
        /// Adds the request logging middleware with the options the action builds. Each request is
        /// logged once the middleware after it in the pipeline has run.
        /// </summary>
        public static IApplicationBuilder UseLoggingMiddleware(this IApplicationBuilder app, Action<LoggingMiddlewareOptions> options)
        {
            var loggingOptions = new LoggingMiddlewareOptions();
            // A null action leaves the options without rules, so every request is logged with
            // nothing masked.
            options?.Invoke(loggingOptions);

            // The options instance is passed to the LoggingMiddleware constructor alongside the
            // next delegate.
            return app.UseMiddleware<LoggingMiddleware>(loggingOptions);
        }
    }
}
