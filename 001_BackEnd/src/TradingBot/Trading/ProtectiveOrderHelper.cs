/*
 * Runs a placement callback up to maxAttempts times, waits 500 ms after each failed attempt except
 * the last, and reports whether any attempt succeeded.
 */
namespace TradingBot.Trading;

public static class ProtectiveOrderHelper
{
    public static async Task<bool> TryPlaceWithRetriesAsync(
        Func<CancellationToken, Task> placeAsync,
        int maxAttempts,
        CancellationToken ct)
    {
        // With maxAttempts at zero or below, the loop never runs and false is returned.
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                await placeAsync(ct);
                return true;
            }
            catch (Exception)
            {
                if (attempt < maxAttempts)
                {
                    await Task.Delay(500, ct);
                }
            }
        }

        return false;
    }
}
