/*
 * Drives HttpHelper against a local echo server. Each test starts the server, builds a helper with
 * its base URL and a JSON formatter, and checks what reached the server or came back. The shared
 * calls counter lets the retry test see how many times "/flaky" was hit. The tests cover path
 * segments, formatters for bodies and queries, error bodies, status tracking, headers and
 * authentication, retries, and the form and plain-string helpers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RennoVik.SSO.Utils;
using RennoVik.SSO.Utils.Authentication;
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Formatters;
using System.Net;
using HttpMethod = RennoVik.SSO.Utils.HttpManager.Enums.HttpMethod;

namespace Tests;

public class HttpHelperTests
{
    public record Echo(string Method, string Path, string Query, string Body, Dictionary<string, string> Headers);
    public record Input(string Name);
    public record Error(string Code);

    /// <summary>
    /// Counts hits on "/flaky". xUnit builds a new instance for each test, so it starts at 0 every
    /// time.
    /// </summary>
    private int calls;

    /// <summary>
    /// Echoes each request as JSON; "/error" answers 400 with an error body, "/flaky" drops the
    /// first connection and "/number" answers 42 as plain text.
    /// </summary>
    private Task<WebApplication> StartEcho() => LocalServer.StartAsync(app => app.Run(async context =>
    {
        // The body is read before routing so the echo can report it.
        var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        switch (context.Request.Path.Value)
        {
            // Interlocked because requests may be served on different threads. Only the first hit
            // is aborted, so the client sees a failed call and a retry succeeds.
            case "/flaky" when Interlocked.Increment(ref calls) == 1:
                context.Abort();
                return;
            case "/error":
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("{\"code\":\"E1\"}");
                return;
            case "/number":
                await context.Response.WriteAsync("42");
                return;
        }
        // Header values become single strings, so repeated values would arrive joined.
        await context.Response.WriteAsJsonAsync(new Echo(context.Request.Method, context.Request.Path, context.Request.QueryString.Value, body,
            context.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString())));
    }));

    [Fact]
    public async Task Get_puts_each_arg_after_the_endpoint_as_a_path_segment()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);

        // Each extra argument becomes one path segment after the endpoint. Without arguments the
        // path is just the endpoint.
        Assert.Equal("/api/users/a/b", (await http.GetAsync<Echo>("api/users", "application/json", null, null, "a", "b")).Path);
        Assert.Equal("/api/users", (await http.GetAsync<Echo>("api/users")).Path);
    }

    [Fact]
    public async Task Post_put_and_query_get_send_the_input_through_the_formatters()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);

        // With null formatters the helper's JSON formatter serialises the input into the body.
        var posted = await http.CallAsync<Input, Echo>("items", new Input("n"), HttpMethod.POST, "application/json", null, null);
        Assert.Equal(("POST", "{\"Name\":\"n\"}"), (posted.Method, posted.Body));

        // The untyped CallAsync returns the raw reply text.
        var put = new JsonCallFormatter().Deserialize<Echo>(await http.CallAsync("items", new Input("m"), HttpMethod.PUT, "application/json"));
        Assert.Equal(("PUT", "{\"Name\":\"m\"}"), (put.Method, put.Body));
        // GetStatusCode holds the status of the most recent call.
        Assert.Equal(HttpStatusCode.OK, http.GetStatusCode);
        // With an empty base URL the endpoint must be a full URL.
        using var bare = new HttpHelper("", new JsonCallFormatter(), null);
        Assert.Contains("\"PUT\"", await bare.CallAsync(app.Url() + "/items", new Input("m"), HttpMethod.PUT, "application/json"));
        Assert.Equal("/items", (await bare.CallAsync<Input, Echo>(app.Url() + "/items", new Input("p"), HttpMethod.POST, "application/json", null, null)).Path);
        Assert.Equal("http://h/a/b/c", RequestPath.Combine("http://h/", "/a/", "b", "c"));

        var queried = await http.CallAsync<Input, Echo>("items", new Input("q"), HttpMethod.GET, "application/json", null, null);
        // A GET sends the input's properties as the query string.
        Assert.Equal(("/items", "?Name=q"), (queried.Path, queried.Query));

        var text = new StringFormatter();
        // StringFormatter on both sides: "x" goes out as text and the reply "42" is parsed as an
        // int.
        Assert.Equal(42, await http.CallAsync<string, int>("number", "x", HttpMethod.POST, "text/plain", text, text));
    }

    [Fact]
    public async Task An_unreadable_reply_becomes_CallManagerException_with_the_error_body()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);

        // The 400 reply cannot be read as int[], so the call throws. The exception carries the
        // reply parsed as the error type: {"code":"E1"} gives Code "E1".
        var error = await Assert.ThrowsAsync<CallManagerException<Error>>(
            () => http.CallAsync<Input, int[], Error>("error", new Input("n"), HttpMethod.POST, "application/json"));
        Assert.Equal("E1", error.ErrorData.Code);

        await Assert.ThrowsAsync<CallManagerException<Error>>(() => http.CallAsync<int[], Error>("error", "application/json"));

        // After the failed GET the recorded status is NotFound.
        Assert.Equal(HttpStatusCode.NotFound, http.GetStatusCode);
        // The untyped call with null formatters does not throw on 400, and it records BadRequest.
        await http.CallAsync("error", new Input("n"), HttpMethod.POST, "application/json", null, null);
        Assert.Equal(HttpStatusCode.BadRequest, http.GetStatusCode);
    }

    [Fact]
    public async Task Header_basic_bearer_and_key_authentication_reach_the_server()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);

        // Adding the same header twice keeps only the first value. Basic authentication sends
        // "a:b" in Base64.
        http.AddHeader("X-Trace", "t1").AddHeader("X-Trace", "t2").BasicAuthorization("a", "b");
        var sent = await http.GetAsync<Echo>("x");
        Assert.Equal(("t1", "Basic YTpi"), (sent.Headers["X-Trace"], sent.Headers["Authorization"]));

        // Bearer replaces the Basic value in Authorization. Authenticate adds the key under the
        // header name given.
        http.BearerAuthorization("token").Authenticate(new AuthHeader { HeaderName = "X-API-KEY", Key = "k1" });
        // The async variant takes the value from the selector, here the Key.
        await http.AuthenticateAsync(new AuthHeader { HeaderName = "X-Other", Key = "k2" }, a => a.Key);
        sent = await http.GetAsync<Echo>("x");
        Assert.Equal(("Bearer token", "k1", "k2"), (sent.Headers["Authorization"], sent.Headers["X-API-KEY"], sent.Headers["X-Other"]));
    }

    [Fact]
    public async Task The_retry_policy_retries_a_thrown_failure()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);

        // With one retry, the aborted first attempt throws and the second succeeds, so the server
        // counts two calls.
        var response = await http.CallAsyncWithRetryPolicy<Input, Echo>("flaky", new Input("n"), HttpMethod.POST, "application/json", null, 1);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(2, calls);
        // With zero retries, this GET carrying a body ends in OperationFailedException.
        await Assert.ThrowsAsync<OperationFailedException>(
            () => http.CallAsyncWithRetryPolicy<Echo>("x", HttpMethod.GET, new StringContent(""), 0));
    }

    [Fact]
    public async Task WebClientRequest_posts_a_form_and_GetString_reads_a_reply()
    {
        await using var app = await StartEcho();
        using var http = new HttpHelper(app.Url(), new JsonCallFormatter(), null);
        var formatter = new JsonCallFormatter();

        // The dictionary is sent as a form-encoded POST body, in insertion order.
        var posted = formatter.Deserialize<Echo>(http.WebClientRequest("form", new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }));
        Assert.Equal(("POST", "a=1&b=2"), (posted.Method, posted.Body));

        // GetString takes a full URL rather than a path under the base.
        Assert.Equal("/plain", formatter.Deserialize<Echo>(http.GetString(app.Url() + "/plain")).Path);
    }
}
