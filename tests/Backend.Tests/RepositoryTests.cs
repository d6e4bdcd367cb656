using Repository.BackendRepository.Implement;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// Every test here shares one TestDatabase, so each uses its own system_type ("choice", "gone") to
/// keep its rows apart from the others.
/// </summary>
public class RepositoryTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase db;
    private readonly BackendRepository repo;

    public RepositoryTests(TestDatabase db)
    {
        this.db = db;
        repo = new BackendRepository(db.Helper);
    }

    /// <summary>
    /// Holds only the columns these tests read; the property names are spelled exactly like the
    /// columns.
    /// </summary>
    private class Row
    {
        public int id { get; set; }
        public string? system_key { get; set; }
        /// <summary>
        /// DeleteOne sets this to 1.
        /// </summary>
        public byte deleted { get; set; }
    }

    /// <summary>
    /// The dictionary keys carry the @ prefix and name the columns.
    /// </summary>
    private Task AddVariable(string type, string key) => repo.AddOneByCustomTable(
        new Dictionary<string, object> { { "@system_type", type }, { "@system_key", key } }, "variable");

    [Fact]
    public async Task Sql_and_table_forms_both_reach_the_rows()
    {
        await AddVariable("choice", "a");
        await AddVariable("choice", "b");

        // (sql, null) binds to the table overload; it must still run as SQL.
        var bySql = await repo.GetAllAsync<string>("SELECT system_key FROM variable WHERE system_type = 'choice' ORDER BY id", null);
        Assert.Equal(new[] { "a", "b" }, bySql);

        // The table form takes the table, a where clause, its parameters and an order clause.
        var byTable = await repo.GetAllAsync<Row>("variable", "system_type = @T", new { T = "choice" }, "id");
        Assert.Equal(new[] { "a", "b" }, byTable.Select(r => r.system_key));

        // The order text may also carry LIMIT; with id DESC this returns the last row added, "b".
        var last = await repo.GetOneAsync<Row>("variable", "system_type = @T", new { T = "choice" }, "id DESC LIMIT 1");
        Assert.Equal("b", last.system_key);
        // A query that matches nothing returns null instead of throwing.
        Assert.Null(await repo.GetOneAsync<Row>("variable", "system_type = 'none'", null));
    }

    [Fact]
    public async Task DeleteOne_marks_the_row_and_PurgeOne_removes_it()
    {
        await AddVariable("gone", "soft");
        await AddVariable("gone", "hard");
        var rows = await repo.GetAllAsync<Row>("variable", "system_type = 'gone'", null, "id");

        // DeleteOne only marks the row as deleted, while PurgeOneAsync removes it, so exactly one
        // row is left.
        await repo.DeleteOne(rows[0].id.ToString(), "variable", "id");
        await repo.PurgeOneAsync(rows[1].id.ToString(), "variable", "id");

        var left = await repo.GetAllAsync<Row>("variable", "system_type = 'gone'", null, "id");
        Assert.Equal("soft", Assert.Single(left).system_key);
        Assert.Equal(1, left[0].deleted);
    }

    [Fact]
    public async Task ReplaceOneDeviceInfo_is_all_or_nothing()
    {
        var imports = new DeviceImportRepository(db.Helper);
        var guid = Guid.NewGuid().ToString();
        await repo.AddOneByCustomTable(new Dictionary<string, object> { { "@device_guid", guid }, { "@device_system_category_layer3", "old" } }, "device");
        await repo.AddOneByCustomTable(new Dictionary<string, object> { { "@device_guid", guid }, { "@device_system_value", "1" } }, "device_disaster");

        Dictionary<string, object> Disaster(string column) => new() { { "@device_guid", guid }, { column, "2" } };
        Task<string> Layer3() => repo.GetOneAsync<string>("SELECT device_system_category_layer3 FROM device WHERE device_guid = @G", new { G = guid });
        Task<List<string>> Disasters() => repo.GetAllAsync<string>("SELECT device_system_value FROM device_disaster WHERE device_guid = @G", new { G = guid });

        // An unknown column makes the call throw. The device row and its disaster rows must then
        // both keep their old values.
        await Assert.ThrowsAnyAsync<Exception>(() => imports.ReplaceOneDeviceInfo(guid,
            new Dictionary<string, object> { { "@device_system_category_layer3", "new" } },
            new List<Dictionary<string, object>> { Disaster("@no_such_column") }));
        Assert.Equal("old", await Layer3());
        Assert.Equal(new[] { "1" }, await Disasters());

        // The valid call replaces the disaster rows instead of adding to them, so only "2" is
        // left.
        await imports.ReplaceOneDeviceInfo(guid,
            new Dictionary<string, object> { { "@device_system_category_layer3", "new" } },
            new List<Dictionary<string, object>> { Disaster("@device_system_value") });
        Assert.Equal("new", await Layer3());
        Assert.Equal(new[] { "2" }, await Disasters());
    }
}
