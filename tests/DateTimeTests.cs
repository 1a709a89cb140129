/*
 * Checks that dates coming in with a request are read in the user's time zone and bound as UTC,
 * and that DateTimeConverter writes UTC values back out in that zone and format. The first test
 * starts a real local server whose controller echoes both bound dates and whether model binding
 * succeeded. The second test drives the converter directly through Newtonsoft settings.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RennoVik.SSO.Utils.Localization;

namespace Tests;

public class DatesController : ControllerBase
{
    /// <summary>
    /// The action returns both values in round-trip form plus ModelState.IsValid, so one string
    /// shows the bound UTC values and whether binding failed.
    /// </summary>
    [HttpGet("dates")]
    public string Get(DateTime at, DateTime? until) =>
        at.ToString("o") + " " + (until?.ToString("o") ?? "none") + " " + ModelState.IsValid;
}

public class DateTimeTests
{
    [Fact]
    public async Task Request_dates_are_read_in_the_user_zone_and_bound_as_utc()
    {
        await using var app = await LocalServer.StartAsync(app => app.MapControllers(), builder =>
        {
            builder.Services.AddSingleton<UserCultureInfo>();
            // AddApplicationPart is needed because DatesController sits in the test assembly,
            // which controller discovery from the bare builder would not scan.
            builder.Services.AddControllers(options => options.RegisterDateTimeProvider(builder.Services))
                .AddApplicationPart(typeof(DatesController).Assembly);
        });
        using var client = new HttpClient();

        // A value with no zone is read in the user zone. As expected here, 10:00 becomes 05:00Z, a
        // zone five hours ahead of UTC. The empty until binds to null and is printed as "none",
        // and the model stays valid.
        Assert.Equal("2024-01-02T05:00:00.0000000Z none True", await client.GetStringAsync(app.Url() + "/dates?at=2024-01-02 10:00:00&until="));
        // A value that already carries Z is kept as is. The date-only value means midnight in the
        // user zone, so it becomes 19:00Z on the previous day.
        Assert.Equal("2024-01-02T10:00:00.0000000Z 2024-01-01T19:00:00.0000000Z True", await client.GetStringAsync(app.Url() + "/dates?at=2024-01-02T10:00:00Z&until=2024-01-02"));
        // "soon" cannot be bound. The action still runs and reports an invalid model.
        Assert.EndsWith("False", await client.GetStringAsync(app.Url() + "/dates?at=soon"));
    }

    [Fact]
    public void DateTimeConverter_writes_utc_values_in_the_user_zone_and_format()
    {
        var culture = new UserCultureInfo { DateTimeFormat = "yyyy-MM-dd HH:mm" };
        // The converter reads the culture through a factory, so each write sees the current
        // UserCultureInfo.
        var settings = new JsonSerializerSettings { Converters = { new DateTimeConverter(() => culture) } };

        // 10:00 UTC is shifted into the user zone as 15:00 and written with the custom format. A
        // null element of the nullable array stays null.
        Assert.Equal("[\"2024-01-02 15:00\",null]", JsonConvert.SerializeObject(new DateTime?[] { new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc), null }, settings));
        // Reading is not supported; the converter only writes.
        Assert.Throws<NotSupportedException>(() => JsonConvert.DeserializeObject<DateTime>("\"2024-01-02 15:00\"", settings));
        var defaults = new JsonSerializerSettings { Converters = { new DateTimeConverter(() => new UserCultureInfo()) } };
        // The default culture's format puts the day first, so 2 January becomes "2/1/2024".
        Assert.Equal("\"2/1/2024 15:00:00\"", JsonConvert.SerializeObject(new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc), defaults));
    }
}
