/*
 * oBIX API settings: base address, user name and password.
 */
namespace Backend.Models
{
    public class ObixApiConfig
    {
        public string? ApiBase { get; set; }
        public string? UserName { get; set; }
        public string? Password { get; set; }
    }

}
