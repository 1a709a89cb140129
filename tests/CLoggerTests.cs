/*
 * Writes entries through CLogger and reads them back. Checks newest-first paging, the level marker
 * written before each message, the caller's source context, and the properties that a log model
 * adds to a single entry.
 */
using RennoVik.SSO.Utils.Logging;
using Serilog.Events;

namespace Tests;

public class CLoggerTests
{
    [Fact]
    public void Written_entries_are_read_back_newest_first_by_page()
    {
        // The Guid tells this test's entries apart from the other entries in the shared log.
        var id = Guid.NewGuid();
        CLogger.Information("first {0}", id);
        CLogger.Warn("second {0}", id);

        // With a page size of 1, page 1 holds the newest entry (the Warn) and page 2 holds the one
        // before it.
        var page = CLogger.Read(null, null, 1, 1);
        Assert.True(page.Total >= 2);
        Assert.Equal($"Warn second {id}", page.Data.Single().RenderMessage());
        Assert.Equal(LogEventLevel.Warning, page.Data.Single().Level);
        // SourceContext names the calling class.
        Assert.Equal("\"Tests.CLoggerTests\"", page.Data.Single().Properties["SourceContext"].ToString());
        Assert.Equal($"Info first {id}", CLogger.Read(null, null, 2, 1).Data.Single().RenderMessage());
    }

    [Fact]
    public void Log_models_and_exceptions_are_written_with_their_details()
    {
        var code = Guid.NewGuid().ToString("N");
        CLogger.ErrorForLog(new LoggerModel { UserCode = code, Action = "Save" }, "school7");

        var entry = CLogger.Read(null, null, 1, 1).Data.Single();
        Assert.Equal((LogEventLevel.Error, "Error"), (entry.Level, entry.RenderMessage()));
        Assert.Equal(($"\"{code}\"", "\"Save\"", "\"Info\""), (entry.Properties["UserCode"].ToString(), entry.Properties["Action"].ToString(), entry.Properties["school7"].ToString()));

        CLogger.Error(new InvalidOperationException("boom"), "failed {0}", code);
        entry = CLogger.Read(null, null, 1, 1).Data.Single();
        Assert.Equal($"Error failed {code}", entry.RenderMessage());
        Assert.IsType<InvalidOperationException>(entry.Exception);
        // The model's UserCode was attached only to the earlier error entry, not to this one.
        Assert.False(entry.Properties.ContainsKey("UserCode"));
    }
}
