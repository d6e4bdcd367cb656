using LitJson;
using Xunit;

namespace BackEnd.Tests;

public class JsonTests
{
    [Fact]
    public void Param_and_Where_write_sorted_json_with_nested_params_as_objects()
    {
        var param = new Param().Add("name", "knight").Add("level", 3).Add("stats", new Param().Add("hp", 10));
        // Adding an existing key replaces its value, and the key keeps its sorted place.
        param.Add("level", 4);

        // Keys are written in sorted order, and a nested Param is written as an object, not as a
        // quoted string.
        Assert.Equal("{\"level\":4,\"name\":\"knight\",\"stats\":{\"hp\":10}}", param.GetJson());
        Assert.Equal("{\"owner_inDate\":\"2024-01-01\"}", new Where().Equal("owner_inDate", "2024-01-01").GetJson());
    }

    [Fact]
    public void Typed_json_is_unmarshalled_to_plain_values()
    {
        var bro = new BackendReturnObject();
        bro.SetReturnValue("{\"rows\":[{\"name\":{\"S\":\"knight\"},\"level\":{\"N\":\"3\"},\"rate\":{\"N\":\"0.5\"},"
            + "\"bag\":{\"L\":[{\"S\":\"sword\"}]},\"flags\":{\"M\":{\"pvp\":{\"BOOL\":true},\"none\":{\"NULL\":true}}}}]}");

        JsonData row = bro.GetUnmarshalledJsonRows()[0];

        Assert.Equal("knight", (string)row["name"]);
        Assert.Equal(3, (int)row["level"]);
        Assert.Equal(0.5, (double)row["rate"]);
        Assert.Equal("sword", (string)row["bag"][0]);
        Assert.True((bool)row["flags"]["pvp"]);
        // A NULL wrapper becomes a null entry, not a missing key.
        Assert.Null(row["flags"]["none"]);
        // The raw rows keep the type wrappers. Only the unmarshalled view strips them.
        Assert.Equal("{\"S\":\"knight\"}", bro.GetJsonRows()[0]["name"].ToJson());
    }
}
