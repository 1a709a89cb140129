/*
 * Runs a small app behind the logging middleware and inspects the log events it leaves in TestLog.
 * The exclude rules mask or drop request headers, query values and JSON body fields, apply one
 * body rule only under a given URL, and skip a path altogether. Each test puts a fresh GUID in its
 * request path and picks its log line out by RequestPath, so lines from other requests or app
 * instances do not get in the way.
 */
using LoggingMiddleware;
using LoggingMiddleware.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Text;

namespace Tests;

public class LoggingMiddlewareTests
{
    /// <summary>
    /// The app answers each request with its path and body, behind the request logging. "/throw"
    /// throws, and the handler in front of the logging answers "handled".
    /// </summary>
    private static Task<WebApplication> StartApp() => LocalServer.StartAsync(app =>
    {
        // Called for every app started, because all tests read the same TestLog.
        TestLog.Install();
        // Sits in front of the logging, so an exception thrown further in passes through the
        // middleware before it is caught here.
        app.Use(async (context, next) =>
        {
            try { await next(); }
            catch (InvalidOperationException) { await context.Response.WriteAsync("handled"); }
        });
        // Rules by kind: X-Secret is replaced and X-Drop removed; token in the query is replaced;
        // Password and User in the body are masked or removed; pin is masked only under
        // /api/login; paths under /health are skipped.
        app.UseLoggingMiddleware(options => options
            .Exclude(ExcludeParam.RequestHeader, "X-Secret", ExcludeAction.Replace, "***")
            .Exclude(ExcludeParam.RequestHeader, "X-Drop", ExcludeAction.Remove)
            .Exclude(ExcludeParam.Url, "token", ExcludeAction.Replace, "hidden")
            .Exclude(ExcludeParam.RequestBody, "$.Password", ExcludeAction.Replace, "***")
            .Exclude(ExcludeParam.RequestBody, "$.User", ExcludeAction.Remove)
            .Exclude(ExcludeParam.RequestBodyInUrl, "/api/login", "$.pin", ExcludeAction.Replace, "***")
            .Exclude(ExcludeParam.Path, "/health", ExcludeAction.Skip));
        app.Run(async context =>
        {
            // The app reads the body itself, so the echo shows whether the middleware left the
            // stream readable.
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            if (context.Request.Path.StartsWithSegments("/throw"))
                throw new InvalidOperationException();
            if (context.Request.Path.StartsWithSegments("/fail"))
                context.Response.StatusCode = 500;
            await context.Response.WriteAsync(context.Request.Path + " " + body);
        });
    });

    /// <summary>
    /// Every request carries one header for each header rule, plus X-Kept, which no rule touches.
    /// </summary>
    private static async Task<string> Post(WebApplication app, string pathAndQuery, string json)
    {
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, app.Url() + pathAndQuery)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json")
        };
        request.Headers.Add("X-Secret", "s3cret");
        request.Headers.Add("X-Drop", "dropped");
        request.Headers.Add("X-Kept", "kept");
        return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Keeps only the middleware's "HTTPDiag" lines for the given path.
    /// </summary>
    private static List<Serilog.Events.LogEvent> Logged(string path) =>
        TestLog.Where(e => e.MessageTemplate.Text.StartsWith("HTTPDiag") && TestLog.Text(e, "RequestPath") == path);

    [Fact]
    public async Task One_request_logs_one_masked_line_and_the_client_gets_the_whole_reply()
    {
        var path = "/api/users/" + Guid.NewGuid().ToString("N");
        var json = "{\"User\":\"u\",\"Password\":\"p\",\"pin\":\"1234\"}";
        await using var app = await StartApp();

        // The client still gets the full path and the unmasked body, so masking affects only the
        // log.
        Assert.Equal(path + " " + json, await Post(app, path + "?token=t1&page=2", json));

        var line = Assert.Single(Logged(path));
        var headers = TestLog.Text(line, "RequestHeaders");
        Assert.Contains("X-Secret = ***", headers);
        Assert.Contains("X-Kept = kept", headers);
        Assert.DoesNotContain("dropped", headers);
        // Only the token value is replaced; page stays in place.
        Assert.Equal("token=hidden&page=2", TestLog.Text(line, "RequestQuery"));
        // Property names come out in lower case, the removed User is logged as null, and Password
        // is masked. pin is left alone because the path is not under /api/login.
        Assert.Equal("{\"user\":null,\"password\":\"***\",\"pin\":\"1234\"}", TestLog.Text(line, "Request"));
        // The request came over loopback.
        Assert.Equal("127.0.0.1", TestLog.Text(line, "RemoteIpAddress"));
    }

    [Fact]
    public async Task An_excluded_path_is_not_logged()
    {
        var path = "/health/" + Guid.NewGuid().ToString("N");
        await using var app = await StartApp();

        await Post(app, path, "{}");

        Assert.Empty(Logged(path));
    }

    [Fact]
    public async Task A_url_scoped_body_rule_masks_only_on_its_url()
    {
        var id = Guid.NewGuid().ToString("N");
        await using var app = await StartApp();

        await Post(app, "/api/login/" + id, "{\"pin\":\"1234\"}");
        await Post(app, "/api/other/" + id, "{\"pin\":\"1234\"}");

        // The same body is masked under /api/login but not under another URL.
        Assert.Equal("{\"pin\":\"***\"}", TestLog.Text(Assert.Single(Logged("/api/login/" + id)), "Request"));
        Assert.Equal("{\"pin\":\"1234\"}", TestLog.Text(Assert.Single(Logged("/api/other/" + id)), "Request"));
    }

    [Fact]
    public async Task A_failed_request_is_logged_at_error_level_with_its_status()
    {
        var path = "/fail/" + Guid.NewGuid().ToString("N");
        await using var app = await StartApp();

        await Post(app, path, "{}");

        var line = Assert.Single(Logged(path));
        // A 500 reply is logged at Error level with its status.
        Assert.Equal((Serilog.Events.LogEventLevel.Error, "500"), (line.Level, TestLog.Text(line, "StatusCode")));
    }

    [Fact]
    public async Task A_handler_in_front_still_answers_when_the_pipeline_throws()
    {
        await using var app = await StartApp();

        // The thrown exception passes through the logging and still reaches the outer handler.
        Assert.Equal("handled", await Post(app, "/throw", "{}"));
    }

    [Fact]
    public async Task A_body_that_cannot_be_fully_masked_is_logged_empty()
    {
        var path = "/api/users/" + Guid.NewGuid().ToString("N");
        await using var app = await StartApp();

        // Two properties whose names differ only in case.
        await Post(app, path, "{\"Password\":\"p\",\"password\":\"q\"}");

        // As asserted, such a body is logged as an empty string rather than masked.
        Assert.Equal("", TestLog.Text(Assert.Single(Logged(path)), "Request"));
    }
}
