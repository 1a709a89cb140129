using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Tests;

/// <summary>
/// Makes Serilog's static logger write to a list the tests read. LoggingMiddleware takes its
/// logger from it once, so every test that logs through Serilog calls Install first.
/// </summary>
internal class TestLog : ILogEventSink
{
    public static readonly List<LogEvent> Events = new List<LogEvent>();

    static TestLog()
    {
        Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(new TestLog()).CreateLogger();
    }

    /// <summary>
    /// Runs the static constructor; call it before the first request or write.
    /// </summary>
    public static void Install() { }

    public void Emit(LogEvent logEvent)
    {
        lock (Events)
        {
            Events.Add(logEvent);
        }
    }

    public static List<LogEvent> Where(Func<LogEvent, bool> match)
    {
        lock (Events)
        {
            return Events.Where(match).ToList();
        }
    }

    public static string Text(LogEvent logEvent, string property)
    {
        return (logEvent.Properties[property] as ScalarValue)?.Value?.ToString();
    }
}
