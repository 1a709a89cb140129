// Stand-in for the DevNet.Logger writer, which no NuGet registry here serves: it writes through
// Serilog's Log.Logger and keeps each entry for ReadLogger, in place of the log search index.
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DevNet.Logger
{
    public static class WriteLogger
    {
        internal static readonly List<LogEvent> Entries = new List<LogEvent>();

        private static readonly ILogger Logger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.Sink(new EntrySink())
            .CreateLogger();

        /// <summary>
        /// Context added by ForContext, used by the next write and then dropped.
        /// </summary>
        private static ILogger context;

        public static void ForContext(Type source)
        {
            context = (context ?? Logger).ForContext(source);
        }

        public static void ForContext(string propertyName, object value)
        {
            context = (context ?? Logger).ForContext(propertyName, value, destructureObjects: true);
        }

        public static void Information(string message)
        {
            Next().Information(message);
        }

        public static void Warning(string message)
        {
            Next().Warning(message);
        }

        public static void Error(string message)
        {
            Next().Error(message);
        }

        public static void Error(Exception exception, string message)
        {
            Next().Error(exception, message);
        }

        public static void Fatal(Exception exception, string message, params object[] args)
        {
            Next().Fatal(exception, message, args);
        }

        public static void CloseAndFlush()
        {
            Log.CloseAndFlush();
        }

        private static ILogger Next()
        {
            var logger = context ?? Logger;
            context = null;
            return logger;
        }

        private class EntrySink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                lock (Entries)
                {
                    Entries.Add(logEvent);
                }
                Log.Logger.Write(logEvent);
            }
        }
    }
}
