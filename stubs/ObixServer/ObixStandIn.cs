// Stand-in for a Niagara station's oBIX server: only the BQL query endpoint that
// NiagaraDataSynchronizeController calls (POST obix/config/Program/ObixQuery/query/ with
// <str val='slot:/STATION/FOLDER|bql:select * from control:ControlPoint '/>, Basic login).
// It answers from the point list it loads (a JSON file), not with a fixed reply.
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ObixServer;

/// <summary>The points the station holds: "FOLDER/.../POINT" paths under one station name.</summary>
public record PointList(string Station, List<StationPoint> Points);

public record StationPoint(string Path, string Value);

public static class ObixStandIn
{
    public static WebApplication Build(string pointsFile, string user, string password, string url)
    {
        var points = JsonSerializer.Deserialize<PointList>(File.ReadAllText(pointsFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var login = "Basic " + Convert.ToBase64String(Encoding.Latin1.GetBytes(user + ":" + password));

        app.MapPost("/obix/config/Program/ObixQuery/query/", async (HttpContext context) =>
        {
            if (context.Request.Headers.Authorization != login)
            {
                return Results.Unauthorized();
            }
            var query = XElement.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()).Attribute("val")?.Value ?? "";
            var match = Regex.Match(query, @"^slot:/([^/|]+)/([^|]*)\|bql:select\s+\*\s+from\s+control:ControlPoint\s*$");
            if (!match.Success)
            {
                return Results.Content(new XElement("err", new XAttribute("display", "unsupported query: " + query)).ToString(), "text/xml");
            }
            string station = match.Groups[1].Value, folder = match.Groups[2].Value.Trim('/') + "/";
            var reply = new XElement("obj", new XAttribute("is", "obix:BqlResult"),
                points.Station != station ? [] : points.Points
                    .Where(p => p.Path.StartsWith(folder, StringComparison.Ordinal))
                    .Select(p => new XElement("str", new XAttribute("val", "/" + p.Path + "/," + p.Value))));
            return Results.Content(reply.ToString(), "text/xml");
        });
        return app;
    }
}
