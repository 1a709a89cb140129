// Part of the DevNet.Logger stand-in: one page of log entries and the count of all of them.
using Serilog.Events;

namespace DevNet.Logger
{
    public class LogDataResponse
    {
        public long Total { get; set; }
        public List<LogEvent> Data { get; set; }
    }
}
