namespace Repository.Models
{
    /// <summary>
    /// Database settings, bound from the "DBConfig" section of appsettings.json.
    /// </summary>
    public class DBConfig
    {
        public MySqlDBConfig MySqlDBConfig { get; set; }
        public MSSqlDBConfig MSSqlDBConfig { get; set; }
    }

    public class MySqlDBConfig
    {
        public string Server { get; set; }
        public string Port { get; set; }
        public string Root { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
    }

    public class MSSqlDBConfig
    {
    }
}
