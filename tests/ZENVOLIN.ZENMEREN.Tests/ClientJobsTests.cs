using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Xunit;
using ZENVOLIN.ZENMEREN.App.Models;
using ZENVOLIN.ZENMEREN.App.RemoteServices;
using ZENVOLIN.ZENMEREN.Domain.Models;
using ZENVOLIN.ZENMEREN.FormServer;

namespace ZENVOLIN.ZENMEREN.App.Tests;

/// <summary>
/// The client's jobs against the stand-in server, started in-process for each test.
/// </summary>
public class ClientJobsTests : IAsyncLifetime
{
    private const string User = "operator";
    private const string Password = "operator";

    /// <summary>
    /// Read from the same reports.json in the same base directory the in-process server loads, so
    /// the expected list matches what GET /FormProcess returns.
    /// </summary>
    private static readonly ReportMetadata[] Reports =
        JsonSerializer.Deserialize<ReportMetadata[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "reports.json")));

    private WebApplication _server;

    public async Task InitializeAsync()
    {
        // Settings are replaced before every test, so no stored session carries over from an
        // earlier one.
        App.Settings = new MemorySettings();
        _server = await Start();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private static async Task<WebApplication> Start(params string[] args)
    {
        // Port 0 lets the OS pick a free port. Later arguments override appsettings.json, as
        // --AccessTokenLifetimeSeconds=1 does below.
        var server = StandInServer.Build(["--urls=http://127.0.0.1:0", .. args]);
        await server.StartAsync();
        // Urls holds the bound address with its real port only after StartAsync. The trailing
        // slash lets relative paths such as missing/ be appended.
        var url = server.Urls.Single() + "/";
        App.RemoteSettings = new RemoteSettings { AuthorityUrl = url, FormApiUrl = url };
        return server;
    }

    [Fact]
    public async Task SignInStoresTheSessionAndLoadsTheReports()
    {
        var client = new FormServiceClient();
        await client.Authorize(User, Password);

        Assert.Equal(User, App.Settings.GetValue("User"));
        Assert.False(string.IsNullOrEmpty(App.Settings.GetValue("Password")));

        var config = new ReportConfigModel();
        config.SetReports(await client.GetReportList());
        // Comparing the JSON of one projection of both lists checks ids, titles and parameters in
        // order, without relying on how the model types define equality.
        Assert.Equal(
            JsonSerializer.Serialize(Reports.Select(r => new { r.Id, r.Title, Params = r.Params.Select(p => new { p.Id, p.Name, p.ParamValues }) })),
            JsonSerializer.Serialize(config.Reports.Select(r => new { r.Id, r.Title, Params = r.Params.Select(p => new { p.Id, p.Name, p.ParamValues }) })));
    }

    [Fact]
    public async Task TheReportListThrowsOnAFailingStatus()
    {
        // Not signed in: the server answers 401.
        await Assert.ThrowsAsync<HttpRequestException>(() => new FormServiceClient().GetReportList());
    }

    [Fact]
    public async Task AWrongPasswordThrowsNamingTheUserAndStoresNothing()
    {
        // ThrowsAsync<Exception> demands exactly that type and not a subclass, so an
        // HttpRequestException would fail this test.
        var error = await Assert.ThrowsAsync<Exception>(() => new FormServiceClient().Authorize(User, "wrong"));

        Assert.Contains(User, error.Message);
        Assert.Empty((MemorySettings)App.Settings);
    }

    [Fact]
    public async Task TheSavedSessionIsRenewedThroughTheStoredRefreshToken()
    {
        await new FormServiceClient().Authorize(User, Password);
        var firstToken = App.Settings.GetValue("Password");

        var client = new FormServiceClient();
        // A second client is used, so the session can come only from the stored User and token.
        Assert.True(await client.Authorize());

        // The server removes a refresh token when it is redeemed and issues a new one, so the
        // stored value must change.
        Assert.NotEqual(firstToken, App.Settings.GetValue("Password"));
        Assert.NotEmpty(await client.GetReportList());
    }

    [Theory]
    [InlineData(null, "token")]
    [InlineData(User, null)]
    public async Task WithoutAStoredUserOrTokenTheSavedSessionIsNotTried(string user, string token)
    {
        // The server is stopped: any call out would fail.
        await _server.StopAsync();
        // Storing null makes GetValue return null, the same as for a name never set.
        App.Settings.SetValue("User", user);
        App.Settings.SetValue("Password", token);

        // With either value missing, Authorize must give false rather than throwing, which it
        // would on reaching the stopped server.
        Assert.False(await new FormServiceClient().Authorize());
    }

    [Fact]
    public async Task ProcessReturnsTheResultComputedFromTheRequestAndTheImage()
    {
        var report = Reports[0];
        var param = report.Params.First();
        // The server looks the chosen value up by Value and writes its Name into the result.
        var value = param.ParamValues.Last();
        var client = new FormServiceClient();
        await client.Authorize(User, Password);

        var result = await client.ProcessData(new FormProcessRequest
        {
            FormId = report.Id,
            ParamValues = [new ReportParamValue { Name = param.Id, Value = value.Value }]
        }, Png(3, 2));

        Assert.Equal(report.Title, result.Title);
        // The server reads width and height from the IHDR chunk, so Png(3, 2) must appear as 3×2.
        Assert.Contains("3×2", result.Description);
        // The server writes the parameter's and the value's Name, HTML-encoded, into one row. The
        // comparison holds only while the test data needs no encoding.
        Assert.Contains(result.Rows, row => row.Columns.Select(c => c.Content).SequenceEqual([param.Name, value.Name]));
    }

    [Fact]
    public async Task ProcessOfAnUnknownFormThrowsTheServersMessage()
    {
        var client = new FormServiceClient();
        await client.Authorize(User, Password);

        var error = await Assert.ThrowsAsync<Exception>(() =>
            client.ProcessData(new FormProcessRequest { FormId = "unknown-form", ParamValues = [] }, Png(1, 1)));

        // The server answers 400 with plain text that names the form id, and the client is
        // expected to pass that text on in a plain Exception.
        Assert.Contains("unknown-form", error.Message);
    }

    [Fact]
    public async Task ProcessThrowsOnAFailingStatusOtherThan400()
    {
        // Only the form API path changes, so sign-in through AuthorityUrl still works while the
        // POST hits an unmapped route and gets 404.
        App.RemoteSettings.FormApiUrl += "missing/";
        var client = new FormServiceClient();
        await client.Authorize(User, Password);

        await Assert.ThrowsAsync<HttpRequestException>(() =>
            client.ProcessData(new FormProcessRequest { FormId = Reports[0].Id, ParamValues = [] }, Png(1, 1)));
    }

    [Fact]
    public async Task ProcessWithALapsedAccessTokenRenewsItAndSendsAgain()
    {
        await _server.DisposeAsync();
        _server = await Start("--AccessTokenLifetimeSeconds=1");
        var client = new FormServiceClient();
        await client.Authorize(User, Password);
        var firstToken = App.Settings.GetValue("Password");
        // After 1.5 s the one-second access token has lapsed, while the refresh token, which has
        // no expiry on this server, stays valid.
        await Task.Delay(TimeSpan.FromSeconds(1.5));

        var result = await client.ProcessData(
            new FormProcessRequest { FormId = Reports[0].Id, ParamValues = [] }, Png(1, 1));

        Assert.Equal(Reports[0].Title, result.Title);
        // A changed stored token shows the client renewed through the refresh grant before sending
        // again.
        Assert.NotEqual(firstToken, App.Settings.GetValue("Password"));
    }

    [Fact]
    public async Task TheVersionCheckReturnsTheServersVersionAndLink()
    {
        var version = await new UnauthorizedClient(App.RemoteSettings.FormApiUrl).CheckNewVersion();

        // Expected values come from the running server's configuration, so the test follows
        // whatever appsettings.json holds.
        Assert.Equal(Version.Parse(_server.Configuration["LatestVersion:Version"]), version.Version);
        Assert.Equal(_server.Configuration["LatestVersion:DownloadUrl"], version.DownloadUrl);
    }

    [Fact]
    public async Task TheVersionCheckThrowsOnAFailingStatus()
    {
        // An unmapped path gives 404, which the version check must turn into HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            new UnauthorizedClient(App.RemoteSettings.FormApiUrl + "missing/").CheckNewVersion());
    }

    /// <summary>
    /// A black RGB picture of the given size, as a PNG file.
    /// </summary>
    private static byte[] Png(int width, int height)
    {
        // IHDR data is 13 bytes: width and height big-endian, then bit depth 8 and colour type 2
        // (RGB). Compression, filter and interlace stay 0.
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        var pixels = new MemoryStream();
        // The zlib stream must be disposed before pixels is read, so that it writes out its final
        // block and checksum.
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest))
        {
            // Each row is one filter byte (0, none) plus three zero bytes per pixel, giving black.
            // For 3×2 that is 2 × (1 + 9) = 20 bytes.
            zlib.Write(new byte[height * (1 + width * 3)]);
        }

        var png = new MemoryStream();
        // This is the fixed PNG file signature, the same bytes the server checks first.
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", pixels.ToArray());
        WriteChunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void WriteChunk(Stream png, string type, byte[] data)
    {
        // The CRC covers the chunk type and data but not the length.
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var crc = ~0u;
        foreach (var b in body)
        {
            crc ^= b;
            for (var bit = 0; bit < 8; bit++)
            {
                // Bitwise CRC-32 with the reflected polynomial PNG uses. 0u - (crc & 1) is all
                // ones when the low bit is set and zero otherwise, so the polynomial is XORed in
                // only then.
                crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
            }
        }

        var word = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
        png.Write(word);
        png.Write(body);
        // The CRC is inverted at the end. Each chunk is written as length, then type plus data,
        // then CRC, all big-endian.
        BinaryPrimitives.WriteUInt32BigEndian(word, ~crc);
        png.Write(word);
    }
}
