/*
 * Builds signed JWT access tokens for a logged-in user. GenerateToken reads the issuer, signing
 * key and lifetime from the JwtSettings section of configuration on every call. It puts the issuer
 * and four user fields into claims and signs them with HMAC-SHA256, using the UTF-8 bytes of the
 * key. The serialized token is then wrapped in a TnToken together with the "bearer" type and the
 * lifetime in seconds.
 */
using Backend.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace Backend.Jwt
{
    public class JwtHelpers:IJwtHelpers
    {
        private readonly IConfiguration _configuration;
        public JwtHelpers(IConfiguration configuration) {
            _configuration = configuration;
        }

        public TnToken GenerateToken(JwtLogin login) {
            // Every value passed into a Claim below, Issuer included, must be non-null, because
            // the Claim constructor rejects a null value.
            string Issuer = _configuration.GetValue<string>("JwtSettings:Issuer");
            string SignKey = _configuration.GetValue<string>("JwtSettings:SignKey");
            // GetValue<int> yields 0 when the key is absent, which gives a token whose expiry
            // equals its start time.
            int JwtLifeSeconds = _configuration.GetValue<int>("JwtSettings:JwtLifeSeconds");
            //Claim表示宣告。
            List<Claim> claims = new List<Claim> {
                new Claim(JwtRegisteredClaimNames.Iss, Issuer),
                new Claim("userinfo_guid", login.userinfo_guid),
                new Claim("account", login.account),
                new Claim("full_name", login.full_name),
                new Claim("email", login.email),
            };

            ClaimsIdentity userClaimsIdentity = new ClaimsIdentity(claims);

            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SignKey));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256Signature);


            DateTime expires = DateTime.Now;
            DateTime notBefore = DateTime.Now.AddSeconds(JwtLifeSeconds);
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            // The constructor takes not-before ahead of expiry, so the token's nbf is the current
            // time and its exp is JwtLifeSeconds later; a lifetime of 3600 gives nbf = now and exp
            // = now + 3600 s.
            JwtSecurityToken token = new JwtSecurityToken(
                Issuer, null, claims, expires, notBefore, creds
            );
            string jwtToken = tokenHandler.WriteToken(token);


            TnToken tnToken = new TnToken();
            tnToken.token = jwtToken;
            tnToken.type = "bearer";
            // Holds the lifetime in seconds (3600 in the example above), not the expiry instant.
            tnToken.expires = JwtLifeSeconds;
            

            return tnToken;
        }
    }

    /// <summary>
    /// Property names match the keys read under JwtSettings, but GenerateToken reads configuration
    /// directly instead of binding this class.
    /// </summary>
    public class JwtSettings
    {
        public string Issuer { get; set; }
        public string SignKey { get; set; }
    }
    /// <summary>
    /// Result handed back by GenerateToken: the compact JWT string, the scheme name and the
    /// lifetime in seconds.
    /// </summary>
    public class TnToken
    {
        public string token { get; set; }
        public string type { get; set; }
        public int expires { get; set; }
    }
}
