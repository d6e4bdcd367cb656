/*
 * Parking service settings: host, prefix, API base, user name and password.
 */
namespace Backend.Models
{
    public class ParkingConfig
    {
        public string? Host { get; set; }
        public string? Prefix { get; set; }
        public string? ApiBase { get; set; }
        public string? UserName { get; set; }
        public string? Password { get; set; }
    }
}
