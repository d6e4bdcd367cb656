using Microsoft.Extensions.Options;
using MySqlConnector;
using Repository.Helper;
using Repository.Models;

namespace Backend.Tests;

/// <summary>
/// A database of its own (random name) on the MariaDB of TEST_MARIADB, built from the app's schema.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    /// <summary>
    /// Climbs from the test build output to the web app folder, which holds Database/schema.sql and
    /// seed.sql.
    /// </summary>
    public static readonly string AppDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../001_BackEnd/src/Backend.WebApp"));

    /// <summary>
    /// Gives a unique name such as "backend_tests_" followed by 10 hex digits, so runs on one
    /// server do not collide.
    /// </summary>
    public string Name { get; } = "backend_tests_" + Guid.NewGuid().ToString("N")[..10];
    public DBConfig Config { get; }
    public IDatabaseHelper Helper { get; }
    private readonly string server;

    public TestDatabase()
    {
        // When TEST_MARIADB is unset, this falls back to a local server on port 33306.
        server = Environment.GetEnvironmentVariable("TEST_MARIADB") ?? "Server=127.0.0.1;Port=33306;User ID=app;Password=app";
        var b = new MySqlConnectionStringBuilder(server);
        Config = new DBConfig
        {
            MySqlDBConfig = new MySqlDBConfig { Server = b.Server, Port = b.Port.ToString(), Root = b.UserID, Password = b.Password, Database = Name },
            MSSqlDBConfig = new MSSqlDBConfig()
        };
        // Runs with no database selected, since the target does not exist yet.
        Run($"CREATE DATABASE `{Name}` CHARACTER SET utf8mb4", null);
        // The schema runs before the seed, because the seed rows need the tables.
        Run(File.ReadAllText(Path.Combine(AppDir, "Database/schema.sql")), Name);
        Run(File.ReadAllText(Path.Combine(AppDir, "Database/seed.sql")), Name);
        // The helper is built only once the database exists and is filled.
        Helper = new DatabaseHelper(Options.Create(Config));
    }

    public object? Scalar(string sql) => Run(sql, Name);

    public object? Run(string sql, string? database)
    {
        // AllowUserVariables lets the scripts use @variables; without it MySqlConnector reads them
        // as missing parameters.
        var b = new MySqlConnectionStringBuilder(server) { Database = database ?? "", AllowUserVariables = true };
        using var conn = new MySqlConnection(b.ConnectionString);
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        // Returns the first column of the first row, or null when there is none.
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// The drop runs with no database selected. IF EXISTS keeps a second call from failing.
    /// </summary>
    public void Dispose() => Run($"DROP DATABASE IF EXISTS `{Name}`", null);

    /// <summary>Settings that point the app at this database.</summary>
    public Dictionary<string, string?> Settings => new()
    {
        ["DBConfig:MySqlDBConfig:Server"] = Config.MySqlDBConfig.Server,
        ["DBConfig:MySqlDBConfig:Port"] = Config.MySqlDBConfig.Port,
        ["DBConfig:MySqlDBConfig:Root"] = Config.MySqlDBConfig.Root,
        ["DBConfig:MySqlDBConfig:Password"] = Config.MySqlDBConfig.Password,
        ["DBConfig:MySqlDBConfig:Database"] = Name,
    };
}
