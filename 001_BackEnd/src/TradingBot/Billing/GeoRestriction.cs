/*
 * Decides whether live trading is blocked by country, using the billing country and a client
 * country read from request headers; ForUser combines the two through IsLiveBlocked.
 */
namespace TradingBot.Billing;

/// <summary>
/// US customers may not use live execution.
/// </summary>
public static class GeoRestriction
{
    private static readonly HashSet<string> Denied = new(StringComparer.OrdinalIgnoreCase) { "US", "USA", "UM", "United States", "United States of America" };

    public static bool IsLiveBlocked(string? billingCountry, string? ipCountry)
    {
        return IsDenied(billingCountry) || IsDenied(ipCountry);
    }

    public static string? ClientCountry(IHeaderDictionary headers)
    {
        // CF-IPCountry wins over X-Country-Code and blank values fall through; null means unknown,
        // which IsDenied never blocks.
        if (headers.TryGetValue("CF-IPCountry", out var cf) && !string.IsNullOrWhiteSpace(cf))
        {
            return cf.ToString();
        }

        if (headers.TryGetValue("X-Country-Code", out var cc) && !string.IsNullOrWhiteSpace(cc))
        {
            return cc.ToString();
        }

        return null;
    }

    private static bool IsDenied(string? country)
    {
        if (string.IsNullOrWhiteSpace(country))
        {
            return false;
        }

        // The value is trimmed but matched whole, so " us " is denied while "U.S." is not.
        var value = country.Trim();
        return Denied.Contains(value);
    }
}
