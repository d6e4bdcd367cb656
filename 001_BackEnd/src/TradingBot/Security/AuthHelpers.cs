/*
 * Extracts a numeric user id and an admin flag from a signed-in principal's claims.
 */
using System.Security.Claims;

namespace TradingBot.Security;

public static class AuthHelpers
{
    public static long RequireUserId(ClaimsPrincipal user)
    {
        // The name-identifier claim wins, and "sub" is only read when it is absent.
        var raw = user.FindFirstValue(ClaimTypes.NameIdentifier) ?? user.FindFirstValue("sub");
        if (!long.TryParse(raw, out var id))
        {
            throw new UnauthorizedAccessException();
        }

        return id;
    }

    public static bool IsAdmin(ClaimsPrincipal user)
    {
        var role = user.FindFirstValue(ClaimTypes.Role);
        return string.Equals(role, "admin", StringComparison.OrdinalIgnoreCase);
    }
}
