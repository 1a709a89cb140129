using RennoVik.SSO.Utils.Logging;
using Serilog.Events;

namespace Tests;

public class CLoggerTests
{
    [Fact]
    public void Written_entries_are_read_back_newest_first_by_page()
    {
        var id = Guid.NewGuid();
        CLogger.Information("first {0}", id);
        CLogger.Warn("second {0}", id);

        var page = CLogger.Read(null, null, 1, 1);
        Assert.True(page.Total >= 2);
        Assert.Equal($"Warn second {id}", page.Data.Single().RenderMessage());
        Assert.Equal(LogEventLevel.Warning, page.Data.Single().Level);
        Assert.Equal($"Info first {id}", CLogger.Read(null, null, 2, 1).Data.Single().RenderMessage());
    }
}
