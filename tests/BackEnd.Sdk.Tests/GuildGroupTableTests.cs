using System.Text.Json.Nodes;
using System.Web;
using BackEnd.Functions;
using BackEnd.GlobalSupport;
using Xunit;

namespace BackEnd.Tests;

/// <summary>The guild, group and player-table engines, called through the public services.</summary>
public partial class FunctionsTests
{
    [Fact]
    public void CreateGuild_sends_the_name_goods_open_flag_and_country_with_the_callers_param()
    {
        server.Reply("/data/social/property/v1.1/guild", 204, "");
        // The caller's own key, merged into the body next to the fields the SDK adds.
        var extra = new Param().Add("motto", "for the king");

        var result = Backend.Guild.CreateGuildV4("round-table", 3, extra, true, CountryCode.SouthKorea);

        Assert.True(result.IsSuccess(), result.ToString());
        var request = Assert.Single(server.Requests);
        Assert.Equal("POST", request.Method);
        var body = JsonNode.Parse(request.Body);
        Assert.Equal("round-table", body["guildName"].GetValue<string>());
        Assert.Equal(3, body["goodsCount"].GetValue<int>());
        Assert.True(body["isOpenGuild"].GetValue<bool>());
        Assert.Equal("KR", body["_countryCode"].GetValue<string>());
        Assert.Equal("for the king", body["motto"].GetValue<string>());
        // The caller's Param still holds only its own key afterwards, so the SDK does not add its
        // fields to it.
        Assert.Single(extra.GetValue().Keys.Cast<string>());
    }

    [Fact]
    public void Guild_list_pages_on_with_the_key_the_previous_page_returned()
    {
        // The first page has no firstKey in its query and answers with one. The second call must
        // send that key back to get camelot.
        server.Reply("/data/social/guild/v3.5", request => request.Path.Contains("firstKey")
            ? (200, "{\"rows\":[{\"guildName\":{\"S\":\"camelot\"}}]}")
            : (200, "{\"rows\":[{\"guildName\":{\"S\":\"avalon\"}}],\"firstKey\":{\"inDate\":{\"S\":\"2024-05-01 10:00\"}}}"));

        var first = Backend.Guild.GetGuildListV4(1);
        var second = Backend.Guild.GetGuildListV4(1, first.FirstKeystring());

        Assert.IsType<GuildFunctions.BackendGuildListReturnObject>(first);
        Assert.Equal("camelot", second.GetFlattenJSON()["rows"][0]["guildName"].ToString());
        var requests = server.Requests.ToArray();
        Assert.Equal("/data/social/guild/v3.5?limit=1", requests[0].Path);
        // The key is compared after URL-decoding, so the escaping of its spaces and colon does not
        // matter.
        var query = HttpUtility.ParseQueryString(new Uri(server.Address + requests[1].Path).Query);
        Assert.Equal(first.FirstKeystring(), query["firstKey"]);
        Assert.Equal("1", query["limit"]);
    }

    [Fact]
    public void Group_members_are_asked_from_the_key_the_previous_page_ended_on()
    {
        server.Reply("/data/gamer/property/user/knights", 200, "{\"rows\":[],\"LastEvaluatedKey\":\"u-9\"}");

        var result = Backend.Group.Member.Get("knights", 5, new LastEvaluatedKey("u 1"));

        Assert.True(result.IsSuccess(), result.ToString());
        // The key string keeps the JSON quotes of the value the server sent.
        Assert.Equal("\"u-9\"", result.LastEvaluatedKeyString());
        // The key's space is escaped as %20, and limit comes before the key.
        Assert.Equal("/data/gamer/property/user/knights?limit=5&LastEvaluatedKey=u%201", Assert.Single(server.Requests).Path);
    }

    [Fact]
    public void Group_leaderboard_page_is_clamped_and_its_rows_read_as_user_items()
    {
        server.Reply("/data/property/leaderboard/lb-1", 200,
            "{\"rows\":[{\"gamerInDate\":\"g-1\",\"nickname\":\"arthur\",\"score\":\"120\",\"index\":0,\"rank\":1,\"level\":\"7\"}]}");

        // A limit of 80 and an offset of -3 go out clamped to 50 and 0.
        var result = Backend.Leaderboard.User.GetLeaderboard("lb-1", 80, -3);

        var item = Assert.Single(result.GetUserLeaderboardList());
        // The rank arrives as the number 1 and is read as the string "1".
        Assert.Equal(("g-1", "arthur", "120", "1"), (item.gamerInDate, item.nickname, item.score, item.rank));
        // The one column beyond the fixed fields becomes the extra name and data.
        Assert.Equal(("level", "7"), (item.extraName, item.extraData));
        Assert.Equal("/data/property/leaderboard/lb-1?limit=50&offset=0", Assert.Single(server.Requests).Path);
    }

    [Fact]
    public void GameData_compresses_the_tables_listed_columns_on_insert_and_expands_them_on_read()
    {
        // The table list names which columns of which table are compressed. Insert has to fetch it
        // before it can write.
        server.Reply("/data/gameinfo/improve/v1/tables", 200, "{\"tables\":[{\"tableName\":\"inventory\",\"compressColumns\":[\"items\"]}]}");
        string stored = null;
        server.Reply("/data/gameinfo/v3.5/union", request =>
        {
            stored = JsonNode.Parse(request.Body)["params"]["items"].GetValue<string>();
            return (200, "{\"inDate\":\"row-1\"}");
        });
        // The read answers with whatever compressed string the insert stored, so the expansion on
        // read is tested against real SDK output.
        server.Reply("/data/gameinfo/v3.3/union/inventory/mine", _ => (200, "{\"rows\":[{\"items\":{\"S\":\"" + stored + "\"},\"gold\":{\"N\":\"5\"}}]}"));

        var insert = Backend.GameData.Insert("inventory", new Param().Add("items", new List<string> { "sword", "shield" }).Add("gold", 5));
        var read = Backend.GameData.GetMyData("inventory", "row-1");

        Assert.True(insert.IsSuccess(), insert.ToString());
        // The stored value decompresses to the list's JSON text.
        Assert.Equal("[\"sword\",\"shield\"]", CompressionHelpers.Compressor.Instance.Decompress(stored));
        Assert.True(read.IsSuccess(), read.ToString());
        var row = read.GetJson()["rows"][0];
        Assert.Equal("shield", row["items"][1].ToString());
        Assert.Equal("5", row["gold"].ToString());
        // The table list is fetched once, before the insert, and the read needs no second fetch.
        Assert.Equal(new[] { "/data/gameinfo/improve/v1/tables", "/data/gameinfo/v3.5/union", "/data/gameinfo/v3.3/union/inventory/mine?inDate=row-1&limit=1" },
            server.Requests.Select(r => r.Path));
    }
}
