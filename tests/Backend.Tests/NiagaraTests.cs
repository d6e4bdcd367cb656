using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using ObixServer;
using Xunit;
using static Backend.Tests.AppFactory;

namespace Backend.Tests;

/// <summary>The app with its oBIX address pointed at the stand-in station (stubs/ObixServer).</summary>
public sealed class NiagaraFactory : AppFactory
{
    public WebApplication Station { get; }
    private readonly string url;

    public NiagaraFactory()
    {
        // Port 0 makes the OS pick a free loopback port; the listener is stopped again so the
        // station can bind that same address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // The station gets the same user name and password that Settings hands the app below, so
        // the two must be changed together.
        Station = ObixStandIn.Build(Path.Combine(TestDatabase.AppDir, "../../../stubs/ObixServer/points.json"), "obixUser", "secret", url);
        // A constructor cannot await, so the start is waited on here; the station must be
        // listening before any test posts.
        Station.StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Starts from the database settings and adds the oBIX address and credentials on top.
    /// </summary>
    protected override Dictionary<string, string?> Settings => new(Db.Settings)
    {
        ["ObixApiConfig:ApiBase"] = url,
        ["ObixApiConfig:UserName"] = "obixUser",
        ["ObixApiConfig:Password"] = "secret",
    };

    protected override void Dispose(bool disposing)
    {
        // This factory started the station, so it also disposes it, before the base app goes.
        Station.DisposeAsync().AsTask().GetAwaiter().GetResult();
        base.Dispose(disposing);
    }
}

public class NiagaraTests : IClassFixture<NiagaraFactory>
{
    private readonly NiagaraFactory app;

    public NiagaraTests(NiagaraFactory app) => this.app = app;

    [Fact]
    public async Task Points_read_from_the_station_become_tags_devices_items_and_menus()
    {
        var client = await app.Admin();
        var raw = await Post(client, "/NiagaraDataSynchronize/RawDataList");
        var points = raw.GetProperty("data");
        Assert.Equal(3, points.GetArrayLength()); // the B1 folder only, not B2
        Assert.Equal("B1_ME_1F_AHU_01", points[0].GetProperty("tag_name").GetString());

        // The raw points are posted back unchanged as the CompareData body.
        var body = new StringContent(points.GetRawText());
        body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        Assert.True((await Json(await client.PostAsync("/NiagaraDataSynchronize/CompareData", body))).GetProperty("data").GetBoolean());

        string? Value(string sql) => app.Db.Scalar(sql)?.ToString();
        // Three points give only two tags and devices, so at least two of the points share a tag
        // name.
        Assert.Equal("B1_ME_1F_AHU_01,B1_ME_2F_AHU_02", Value("SELECT GROUP_CONCAT(niagara_tags ORDER BY niagara_tags) FROM import_niagara_tag"));
        Assert.Equal("B1_ME_1F_AHU_01,B1_ME_2F_AHU_02", Value("SELECT GROUP_CONCAT(device_number ORDER BY device_number) FROM device WHERE deleted = 0"));
        Assert.Equal("Hum,Temp", Value("SELECT GROUP_CONCAT(points ORDER BY points) FROM device_item WHERE device_name_tag = 'AHU' AND is_link = 1"));
        Assert.Equal("1", Value("SELECT COUNT(*) FROM building_menu WHERE building_tag = 'B1' AND main_system_tag = 'ME' AND sub_system_tag = 'AHU'"));
        Assert.Equal("1F,2F", Value("SELECT GROUP_CONCAT(floor_tag ORDER BY floor_tag) FROM sub_system_floor WHERE building_tag = 'B1'"));

        // Stopping the station answers the next read with code "9999". The fixture is shared by
        // the whole class, so any later test here would find the station stopped.
        await app.Station.StopAsync();
        Assert.Equal("9999", (await Post(client, "/NiagaraDataSynchronize/RawDataList")).GetProperty("code").GetString());
    }
}
