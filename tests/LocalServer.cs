using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Tests;

/// <summary>
/// A real Kestrel app on 127.0.0.1 with a free port, for the parts that talk HTTP.
/// </summary>
internal static class LocalServer
{
    public static async Task<WebApplication> StartAsync(Action<WebApplication> pipeline, Action<WebApplicationBuilder> services = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        services?.Invoke(builder);
        var app = builder.Build();
        pipeline(app);
        await app.StartAsync();
        return app;
    }

    public static string Url(this WebApplication app) => app.Urls.First();
}
