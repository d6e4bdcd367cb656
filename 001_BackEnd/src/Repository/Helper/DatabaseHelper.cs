using Microsoft.Extensions.Options;
using MySqlConnector;
using Repository.Models;
using System.Data.Common;

namespace Repository.Helper
{
    public interface IDatabaseHelper
    {
        DbConnection GetConnection();
    }

    /// <summary>
    /// Opens connections to the MySQL / MariaDB database named in DBConfig:MySqlDBConfig.
    /// </summary>
    public class DatabaseHelper : IDatabaseHelper
    {
        private readonly string connectionString;

        public DatabaseHelper(IOptions<DBConfig> options)
        {
            var config = options.Value.MySqlDBConfig;
            // Port falls back to 3306, and a non-numeric value throws here. With these options
            // GUID columns stay strings or bytes, and TINYINT(1) flags such as deleted and is_link
            // read as numbers, not bool.
            connectionString = new MySqlConnectionStringBuilder
            {
                Server = config.Server,
                Port = uint.Parse(config.Port ?? "3306"),
                UserID = config.Root,
                Password = config.Password,
                Database = config.Database,
                GuidFormat = MySqlGuidFormat.None,
                TreatTinyAsBoolean = false,
                CharacterSet = "utf8mb4"
            }.ConnectionString;
        }

        public DbConnection GetConnection()
        {
            // Returns a new, unopened connection; the caller disposes it.
            return new MySqlConnection(connectionString);
        }
    }
}
