/*
 * Issues and checks HS256-signed JWTs from one shared secret. CreateToken signs a 12-hour token
 * carrying the user's id, email and role. ValidationParameters returns the matching checks, using
 * the same key, issuer and audience.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using TradingBot.Models;

namespace TradingBot.Security;

public sealed class JwtTokenService
{
    private readonly byte[] key;
    private readonly string issuer = "TradingBot";

    public JwtTokenService(string secret)
    {
        // The check counts characters. Each character is at least one UTF-8 byte, so the key is at
        // least 32 bytes (256 bits).
        if (string.IsNullOrWhiteSpace(secret) || secret.Length < 32)
            throw new InvalidOperationException("JWT_SECRET is required (min 32 characters).");
        key = Encoding.UTF8.GetBytes(secret);
    }

    public string CreateToken(UserRecord user)
    {
        var claims = new[]
        {
            new Claim(JwtRegisteredClaimNames.Sub, user.Id.ToString()),
            new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new Claim(ClaimTypes.Email, user.Email),
            new Claim(ClaimTypes.Role, user.Role)
        };
        var creds = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256);
        // The issuer string doubles as the audience, which ValidationParameters expects.
        var token = new JwtSecurityToken(
            issuer: issuer,
            audience: issuer,
            claims: claims,
            expires: DateTime.UtcNow.AddHours(12),
            signingCredentials: creds);
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>
    /// Built fresh on each read. The one-minute ClockSkew lets a token pass up to a minute after
    /// its 12-hour expiry.
    /// </summary>
    public TokenValidationParameters ValidationParameters => new()
    {
        ValidateIssuer = true,
        ValidateAudience = true,
        ValidateLifetime = true,
        ValidateIssuerSigningKey = true,
        ValidIssuer = issuer,
        ValidAudience = issuer,
        IssuerSigningKey = new SymmetricSecurityKey(key),
        ClockSkew = TimeSpan.FromMinutes(1)
    };
}
