// Part of the DevNet.Logger stand-in: makes Serilog, writing to the console, the host's logger,
// and logs each request.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace DevNet.Logger.Application
{
    public static class ApplicationExtensions
    {
        public static void AddDevNetLogging(this IHostApplicationBuilder builder)
        {
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(builder.Configuration)
                .Enrich.FromLogContext()
                .WriteTo.Console()
                .CreateLogger();
            builder.Services.AddSerilog();
        }

        public static void AddDevNetLoggingApp(this IApplicationBuilder app)
        {
            app.UseSerilogRequestLogging();
        }
    }
}
