/*
 * User fields that GenerateToken writes as claims; JwtGet adds integer nbf and exp fields named
 * after the standard JWT time claims.
 */
namespace Backend.Models
{
    public class JwtLogin
    {
        public string userinfo_guid { get; set; }
        public string account { get; set; }
        public string full_name { get; set; }
        public string email { get; set; }
    }
    public class JwtGet : JwtLogin
    {
        public int nbf { get; set; }
        public int exp { get; set; }
    }
}
