/*
 * Settings holder for an SMS API: credentials, an Encoded value and the API address.
 */
namespace Backend.Models
{
    public class SMSConfig
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Encoded { get; set; }
        public string Api { get; set; }
    }
}
