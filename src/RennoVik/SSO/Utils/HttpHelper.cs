/*
 * Wraps one HttpClient for calls to a service rooted at baseUrl. Fluent setters add default
 * headers and credentials, which every later request shares. CallAsync, GetAsync and the retry
 * methods send requests through an ICallFormatter, preferring the per-call formatter over the
 * constructor's one. GET requests go through CallGetAsync, which turns the input into path
 * segments or a query string, while POST and PUT combine baseUrl and endpoint. The TException
 * overloads turn any failure into CallManagerException by deserializing the exception message.
 * CallAsync<TIn, TOut> sets that message to the raw body when it cannot read the response.
 */
using DevNet.Logger;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using RennoVik.SSO.Utils;
using RennoVik.SSO.Utils.Abstractions;
using RennoVik.SSO.Utils.Authentication;
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.HttpManager.Enums;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using HttpMethod = RennoVik.SSO.Utils.HttpManager.Enums.HttpMethod;

namespace RennoVik.SSO.Utils
{
    /// <summary>
    /// Dispose releases the client and, when it was created here, its handler.
    /// </summary>
    public class HttpHelper : IDisposable
    {
        /// <summary>
        /// May be null or empty; GET, PUT and the WebClient path then use the endpoint alone, and
        /// RequestPath.Combine skips the empty part for POST, giving the endpoint trimmed of
        /// slashes.
        /// </summary>
        private readonly string baseUrl;
        /// <summary>
        /// Fallback formatter, used whenever a per-call request or response formatter is null.
        /// </summary>
        private readonly ICallFormatter formatter;
        /// <summary>
        /// Shared by every call; headers set through the fluent methods become
        /// DefaultRequestHeaders and so go out with every later request.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Created only when no factory is given; it stays null otherwise, which Dispose tolerates
        /// through the null-conditional call.
        /// </summary>
        private readonly HttpClientHandler httpClientHandler;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Last response stored by CallAsync&lt;TIn&gt;, the only method in this class that assigns
        /// it; GetStatusCode reads it.
        /// </summary>
        public HttpResponseMessage httpResponse;
        public HttpHelper(string baseUrl, ICallFormatter formatter, IHttpClientFactory httpClientFactory, string clientName = null)
        {
            _httpClientFactory = httpClientFactory;
            this.baseUrl = baseUrl;
            this.formatter = formatter;
            if (_httpClientFactory != null)
            {
                // The named client's handler and settings come from the factory registration; no
                // handler is built here, so the certificate callback below does not apply to it.
                client = _httpClientFactory.CreateClient(clientName ?? "HttpClientWithSSLUntrusted");
                return;
            }
            httpClientHandler = new HttpClientHandler();
            // Accepts a server certificate only when SslPolicyErrors is None, the same outcome as
            // the default check.
            httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
            this.client = new HttpClient(httpClientHandler);
            this.client.DefaultRequestHeaders.Clear();
        }

        public HttpHelper AddHeader(string key, string value)
        {
            // Only the first value for a key is kept; later calls with the same key are ignored
            // rather than replacing it.
            if (!this.client.DefaultRequestHeaders.Contains(key))
            {
                this.client.DefaultRequestHeaders.Add(key, value);
            }

            return this;
        }

        public HttpHelper BasicAuthorization(string userName, string password)
        {
            // Credentials are joined as "user:password" and encoded as ASCII, so characters
            // outside ASCII become '?' before Base64; assigning Authorization replaces any earlier
            // Basic or Bearer value.
            var auth = System.Text.Encoding.ASCII.GetBytes(userName + ":" + password);
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(auth));
            return this;
        }

        public HttpHelper BearerAuthorization(string token)
        {
            // Replaces any Authorization header set before, including one from BasicAuthorization.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            return this;
        }

        public HttpHelper Authenticate(AuthHeader header)
        {
            // Add appends, so calling this twice with the same header name sends both values,
            // unlike AddHeader which keeps the first.
            client.DefaultRequestHeaders.Add(header?.HeaderName, header?.Key);

            return this;
        }

        public async Task AuthenticateAsync(AuthBase auth, Expression<Func<AuthBase, string>> z)
        {
            // An auth whose AuthType is neither InHeader nor Endpoint throws ArgumentException.
            switch (auth.AuthType)
            {
                case HttpManager.AuthType.InHeader:
                    var header = auth as AuthHeader;
                    client.DefaultRequestHeaders.Add(header?.HeaderName, header?.Key);
                    break;
                case HttpManager.AuthType.Endpoint:
                    var authEndpoint = auth as AuthEndpoint;
                    var authUrl = baseUrl + "/" + authEndpoint?.AuthUrl;
                    await Task.Delay(1);
                    break;
                default:
                    throw new ArgumentException("AuthType");
            }
        }

        /// <summary>
        /// Runs the deserializing CallAsync&lt;TIn, TOut&gt; and turns any exception into
        /// CallManagerException&lt;TException&gt;. Its ErrorData comes from deserializing the
        /// exception message, which is the raw response body when the body could not be read as
        /// TOut, so a service error payload becomes ErrorData. If Deserialize itself throws here,
        /// that exception escapes in place of CallManagerException.
        /// </summary>
        public async Task<TOut> CallAsync<TIn, TOut, TException>(string endpoint, TIn input, HttpMethod method,
            string mediaType, ICallFormatter requestformatter = null, ICallFormatter responseformatter = null)
        {
            try
            {
                return await CallAsync<TIn, TOut>(endpoint, input, method, mediaType, requestformatter, responseformatter);
            }
            catch (Exception ex)
            {
                throw new CallManagerException<TException> { ErrorData = responseformatter != null ? responseformatter.Deserialize<TException>(ex.Message) : formatter.Deserialize<TException>(ex.Message) };
            }
        }

        /// <summary>
        /// Same conversion as the overload above, for GET calls whose arguments become path
        /// segments through GetAsync.
        /// </summary>
        public async Task<TOut> CallAsync<TOut, TException>(string endpoint, string mediaType, ICallFormatter requestformatter = null, ICallFormatter responseformatter = null, params string[] args)
        {
            try
            {
                var result = await GetAsync<TOut>(endpoint, mediaType, requestformatter, responseformatter, args);
                return result;
            }
            catch (Exception ex)
            {
                throw new CallManagerException<TException> { ErrorData = responseformatter != null ? responseformatter.Deserialize<TException>(ex.Message) : formatter.Deserialize<TException>(ex.Message) };
            }
        }

        /// <summary>
        /// Builds the request URL from input: each ParamsOnlyValues value follows the endpoint after a "/", any
        /// other type becomes "?Name=Value&amp;..." from its public properties. Path values are
        /// appended as given, query values URL-encoded.
        /// </summary>
        private async Task<HttpResponseMessage> CallGetAsync<TIn>(string endpoint, TIn input)
        {
            var querystring = string.Empty;
            IEnumerable<string> queryValues = null;
            // A null input sends the bare URL with no suffix.
            if (input != null)
            {
                // Matches any constructed IEnumerable<T> interface type, since the comparison is
                // against the open IEnumerable<> definition; the as-cast then gives null for other
                // element types, leaving no suffix. A List<ParamsOnlyValues> passed as its own
                // type fails this test and is read for its properties instead. Example: args "7"
                // and "a" give "/7/a".
                if (typeof(TIn).IsGenericType && typeof(TIn).GetGenericTypeDefinition() ==
                    typeof(IEnumerable<ParamsOnlyValues>).GetGenericTypeDefinition())
                {
                    queryValues = (input as IEnumerable<ParamsOnlyValues>)?.Select(s => s.Value);
                    querystring = queryValues != null ? string.Concat(queryValues.Select(s => "/" + s)) : string.Empty;
                }
                else
                {
                    // Reads every public property of TIn through reflection; a null value leaves
                    // the value empty, e.g. {Id=3, Name=null} gives "?Id=3&Name=".
                    queryValues = typeof(TIn).GetProperties()
                        .Select(p => $"{p.Name}={WebUtility.UrlEncode(typeof(TIn).GetProperty(p.Name)?.GetValue(input, null)?.ToString())}");
                    // queryValues is never null in this branch, so a type with no public
                    // properties still yields a lone "?".
                    querystring = queryValues != null ? "?" + string.Join("&", queryValues) : string.Empty;
                }
            }
            // An empty base URL means the endpoint alone.
            var combine = string.IsNullOrEmpty(baseUrl) ? endpoint : RequestPath.Combine(baseUrl, endpoint);
            if (!string.IsNullOrEmpty(querystring))
            {

                combine += querystring;
            }
            // The status code is not checked here, so callers receive error responses as well as
            // successful ones.
            var response = await client.GetAsync(combine);
            return response;
        }

        public async Task<TOut> GetAsync<TOut>(string endpoint, string mediaType = "application/json",
            ICallFormatter requestformatter = null, ICallFormatter responseformatter = null, params string[] args)
        {
            // Each argument becomes one path segment; with no arguments the request goes to the
            // endpoint alone. args itself must not be null.
            var input = args.Select(s => new ParamsOnlyValues { Value = s });
            var result =
                await CallAsync<IEnumerable<ParamsOnlyValues>, TOut>(endpoint, input, HttpMethod.GET, mediaType,
                    requestformatter, responseformatter);
            return result;
        }

        public string GetString(string endpoint,
                string mediaType = "application/json",
                ICallFormatter requestformatter = null,
                ICallFormatter responseformatter = null,
                params string[] args)
        {
            // Sends the endpoint as given, without baseUrl, and blocks on Result until the body
            // has been read.
            var result = client.GetAsync(endpoint).Result;
            if (result == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }

            return result?.Content.ReadAsStringAsync().Result;
        }
        /// <summary>
        /// Serializes input for POST as UTF-8 StringContent of the given media type, then
        /// deserializes the body whatever the status code. Six-argument calls in this class, such
        /// as GetAsync and the TException overload, resolve here rather than to the overload that
        /// returns the raw response.
        /// </summary>
        public async Task<TOut> CallAsync<TIn, TOut>(string endpoint, TIn input, HttpMethod method,
            string mediaType,
            ICallFormatter requestformatter = null,
            ICallFormatter responseformatter = null)
        {
            HttpResponseMessage res = null;

            switch (method)
            {
                case HttpMethod.GET:
                    res = await CallGetAsync(endpoint, input);
                    break;
                case HttpMethod.POST:
                    res = await client.PostAsync(RequestPath.Combine(baseUrl, endpoint),
                        new StringContent(requestformatter?.Serialize(input) ?? formatter.Serialize(input), Encoding.UTF8, mediaType));
                    break;
                case HttpMethod.PUT:
                    break;
            }

            if (res == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }

            var result = await res?.Content.ReadAsStringAsync();

            try
            {
                // On a failed parse the body text becomes the exception message, which the
                // TException overloads then deserialize as the error payload.
                return responseformatter != null ? responseformatter.Deserialize<TOut>(result) : formatter.Deserialize<TOut>(result);
            }
            catch (Exception)
            {
                throw new Exception(result);
            }
        }

        /// <summary>
        /// Sends the same requests as the overload above but returns the response itself, leaving
        /// status handling, reading of the body and disposal to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> CallAsync<TIn, TOut>(string endpoint, TIn input,
           HttpMethod method,
           string mediaType,
           ICallFormatter requestformatter = null)
        {
            HttpResponseMessage res = null;

            switch (method)
            {
                case HttpMethod.GET:
                    res = await CallGetAsync(endpoint, input);
                    break;
                case HttpMethod.POST:
                    res = await client.PostAsync(RequestPath.Combine(baseUrl, endpoint),
                        new StringContent(requestformatter?.Serialize(input) ?? formatter.Serialize(input), Encoding.UTF8, mediaType));
                    break;
                case HttpMethod.PUT:
                    break;
            }

            if (res == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }

            return res;

        }

        /// <summary>
        /// Retries on any exception with exponential backoff: attempt n waits 2^n seconds, so
        /// maxRetryCount 3 makes up to four attempts with waits of 2, 4 and 8 seconds. With the
        /// default 0 the call runs once. Error status codes do not make HttpClient throw, so such
        /// responses return at once without a retry.
        /// </summary>
        public async Task<HttpResponseMessage> CallAsyncWithRetryPolicy<TIn, TOut>(string endpoint, TIn input, HttpMethod method,
                string mediaType, ICallFormatter requestformatter = null, int maxRetryCount = 0)
        {
            var policy = Policy.Handle<Exception>()
                   .WaitAndRetryAsync( // specify the retry policy, in this case retry with exponential backoff
                       maxRetryCount, // the number of times to retry
                       attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)) // calculate the delay between retries
                   );
            HttpResponseMessage response = null;
            // response is captured from the lambda, and each attempt overwrites it.
            await policy.ExecuteAsync(async () =>
            {
                try
                {
                    switch (method)
                    {
                        case HttpMethod.GET:
                            response = await CallGetAsync(endpoint, input);
                            break;
                        case HttpMethod.POST:
                            response = await client.PostAsync(RequestPath.Combine(baseUrl, endpoint),
                                new StringContent(requestformatter?.Serialize(input) ?? formatter.Serialize(input), Encoding.UTF8, mediaType));
                            break;
                        case HttpMethod.PUT:
                            break;
                    }
                }
                // retry the above original code
                catch (Exception ex)
                {
                    // log the exception or do any other necessary handling
                    WriteLogger.Error(ex.Message);
                    // Rethrowing lets Polly see the failure and schedule the next attempt; after
                    // the last attempt the exception leaves this method.
                    throw;
                }
            });

            if (response == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }

            return response;
        }

        /// <summary>
        /// Posts caller-built HttpContent with the same backoff as the overload above; the same
        /// content instance is sent on every attempt.
        /// </summary>
        public async Task<HttpResponseMessage> CallAsyncWithRetryPolicy<TOut>(string endpoint,
            HttpMethod method,
            HttpContent httpContent,
            int maxRetryCount = 0)
        {
            var policy = Policy.Handle<Exception>()
                   .WaitAndRetryAsync( // specify the retry policy, in this case retry with exponential backoff
                       maxRetryCount, // the number of times to retry
                       attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)) // calculate the delay between retries
                   );
            HttpResponseMessage response = null;
            await policy.ExecuteAsync(async () =>
            {
                try
                {
                    switch (method)
                    {
                        case HttpMethod.GET:

                            break;
                        case HttpMethod.POST:
                            response = await client.PostAsync(RequestPath.Combine(baseUrl, endpoint), httpContent);
                            break;
                        case HttpMethod.PUT:
                            break;
                    }
                }
                // retry the above original code
                catch (Exception ex)
                {
                    // log the exception or do any other necessary handling
                    WriteLogger.Error(ex.Message);
                    throw;
                }
            });

            if (response == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }

            return response;
        }

        /// <summary>
        /// Status of the response kept by CallAsync&lt;TIn&gt;, or NotFound before any such call;
        /// the private setter does nothing.
        /// </summary>
        public HttpStatusCode GetStatusCode
        {
            get { return httpResponse?.StatusCode ?? HttpStatusCode.NotFound; }
            private set { }
        }
        /// <summary>
        /// Returns the body as text without deserializing it and keeps the response for
        /// GetStatusCode. POST and PUT use url, while GET goes through CallGetAsync, which builds
        /// its own URL with the same empty-base rule.
        /// </summary>
        public async Task<string> CallAsync<TIn>(string endpoint, TIn input, HttpMethod method,
           string mediaType,
           ICallFormatter requestformatter = null,
           ICallFormatter responseformatter = null)
        {
            HttpResponseMessage res = null;
            var url = string.IsNullOrEmpty(baseUrl) ? endpoint : RequestPath.Combine(baseUrl, endpoint);
            switch (method)
            {
                case HttpMethod.GET:
                    res = await CallGetAsync(endpoint, input);
                    break;
                case HttpMethod.POST:
                    res = await client.PostAsync(url,
                        new StringContent(requestformatter?.Serialize(input) ?? formatter.Serialize(input), Encoding.UTF8, mediaType));
                    break;
                case HttpMethod.PUT:
                    res = await client.PutAsync(url,
                        new StringContent(requestformatter?.Serialize(input) ?? formatter.Serialize(input), Encoding.UTF8, mediaType));
                    break;

            }

            if (res == null)
            {
                throw new OperationFailedException("TR_SOMETHING_WENT_WRONG_EXC");
            }
            // Stored before the body is read, so the status is available even if reading the body
            // fails.
            httpResponse = res;
            return await res?.Content.ReadAsStringAsync();

        }
        /// <summary>
        /// Posts requestParams as a form-urlencoded body through a new WebClient; UploadString
        /// without a method argument sends POST. The shared HttpClient and its default headers are
        /// not used on this path.
        /// </summary>
        public string WebClientRequest(string endpoint, string requestParams, IDictionary<string, string> headers = null)
        {
            var result = string.Empty;
            using (WebClient client = new System.Net.WebClient())
            {
                if (headers != null && headers.Count > 0)
                {
                    foreach (var header in headers)
                    {
                        client.Headers[header.Key] = header.Value;
                    }
                }
                string theUrlToPost = string.IsNullOrEmpty(baseUrl) ? endpoint : RequestPath.Combine(baseUrl, endpoint);
                // Set after the caller's headers, so it overrides any Content-Type passed in
                // headers.
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                result = client.UploadString(theUrlToPost, requestParams);
            }
            return result;
        }

        /// <summary>
        /// url is treated as an endpoint under baseUrl, and the encoded pairs become the POST body,
        /// not part of the URL.
        /// </summary>
        public string WebClientRequest(string url, IDictionary<string, string> querystringParams, IDictionary<string, string> headers = null)
        {
            return WebClientRequest(url, BuildQuerystring(querystringParams), headers);
        }

        /// <summary>
        /// Keys and values are URL-encoded, then joined: {a:1, b:2} gives "a=1&amp;b=2". A null
        /// dictionary throws NullReferenceException.
        /// </summary>
        private string BuildQuerystring(IDictionary<string, string> querystringParams)
        {
            var items = new List<string>();
            foreach (var item in querystringParams)
            {
                items.Add(WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value));
            }
            return string.Join("&", items);
        }

        /// <summary>
        /// Disposes the client even when it came from the factory; the handler is null in that
        /// case.
        /// </summary>
        public void Dispose()
        {
            client?.Dispose();
            httpClientHandler?.Dispose();
        }

        /// <summary>
        /// Wraps GET path arguments so CallGetAsync can tell them apart from an object whose
        /// properties form a query string.
        /// </summary>
        private class ParamsOnlyValues
        {
            public string Value { get; set; }
        }
    }

    public static class RequestPath
    {
        /// <summary>
        /// Removes every leading and trailing ch, e.g. "//a/b//" becomes "a/b".
        /// </summary>
        private static string TrimStartEnd(this string str, char ch) => str.TrimStart(ch).TrimEnd(ch);
        public static string Combine(params string[] paths)
        {
            if (paths.Length < 2)
                throw new ArgumentException("Cannot combine paths", "paths.Length");

            var builder = new StringBuilder();

            // Each non-empty part is added once, so an empty base URL leaves just the endpoint.
            for (int i = 0; i < paths.Length; i++)
            {
                if (!String.IsNullOrEmpty(paths[i]))
                {
                    builder.AppendFormat("{0}/", paths[i].TrimStartEnd('/'));
                }
            }

            var result = builder.ToString();
            return result.TrimStartEnd('/');
        }

    }
}
