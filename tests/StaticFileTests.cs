/*
 * Checks that static files served through a NotFoundFileProvider answer a request for an unknown
 * script path with status 200 and an empty body.
 */
using Microsoft.AspNetCore.Builder;
using RennoVik.SSO.Utils.Internal;
using System.Net;

namespace Tests;

public class StaticFileTests
{
    [Fact]
    public async Task Every_static_path_is_served_as_an_empty_file()
    {
        await using var app = await LocalServer.StartAsync(app => app.UseStaticFiles(new StaticFileOptions { FileProvider = new NotFoundFileProvider() }));
        using var client = new HttpClient();

        // The file name does not exist, yet the assertions below still expect success.
        var response = await client.GetAsync(app.Url() + "/scripts/missing.js");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("", await response.Content.ReadAsStringAsync());
    }
}
