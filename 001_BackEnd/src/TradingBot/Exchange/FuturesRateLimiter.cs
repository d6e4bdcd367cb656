/*
 * Tracks request weight for a one-minute window and a ban deadline, all under one lock, so callers
 * can pause before sending REST requests. Reported weight comes in through ObserveUsedWeight and
 * bans through ObserveBan. ShouldThrottle and WaitIfNeededAsync read that shared state. The window
 * resets lazily: RollWindow zeroes the weight only when one of these members runs at least a
 * minute after windowStart.
 */
namespace TradingBot.Exchange;

/// <summary>
/// Coordinates REST budget across the process. When <see cref="SoftLimit"/> is
/// approached, callers should back off instead of hammering public APIs.
/// </summary>
public sealed class FuturesRateLimiter
{
    private readonly int softLimit;
    private int usedWeight;
    private readonly object gate = new();
    private DateTimeOffset windowStart = DateTimeOffset.UtcNow;
    private DateTimeOffset blockedUntil = DateTimeOffset.MinValue;

    public FuturesRateLimiter(int limitPerMinute = 2400, int softLimit = 1800)
    {
        LimitPerMinute = limitPerMinute;
        this.softLimit = softLimit;
    }

    public int LimitPerMinute { get; }
    public int SoftLimit => softLimit;

    public int UsedWeight
    {
        get { lock (gate) return usedWeight; }
    }

    /// <summary>Seconds until the block expires (0 if not blocked).</summary>
    public double BlockedSecondsRemaining
    {
        get
        {
            lock (gate)
            {
                var r = blockedUntil - DateTimeOffset.UtcNow;
                // Rounds up, so 1.2 seconds left reports as 2 and any remaining fraction never
                // shows as 0.
                return r > TimeSpan.Zero ? Math.Ceiling(r.TotalSeconds) : 0;
            }
        }
    }

    public bool ShouldThrottle
    {
        get
        {
            lock (gate)
            {
                RollWindow();
                return usedWeight >= softLimit || DateTimeOffset.UtcNow < blockedUntil;
            }
        }
    }

    /// <summary>Update tracked weight for the current one-minute window.</summary>
    public void ObserveUsedWeight(int weight)
    {
        lock (gate)
        {
            RollWindow();
            // Keeps the highest weight seen in the window, so a late lower report cannot lower it;
            // reports of 900 then 700 leave 900.
            usedWeight = Math.Max(usedWeight, weight);
        }
    }

    public void ObserveBan(TimeSpan? retryAfter = null)
    {
        lock (gate)
        {
            // With no retry hint the block lasts 60 seconds; a new ban overwrites the deadline
            // even when it is shorter.
            var wait = retryAfter ?? TimeSpan.FromSeconds(60);
            blockedUntil = DateTimeOffset.UtcNow + wait;
        }
    }

    public async Task WaitIfNeededAsync(CancellationToken ct = default)
    {
        while (true)
        {
            TimeSpan wait;
            lock (gate)
            {
                RollWindow();
                if (DateTimeOffset.UtcNow < blockedUntil)
                    wait = blockedUntil - DateTimeOffset.UtcNow;
                else if (usedWeight >= softLimit)
                    wait = TimeSpan.FromMilliseconds(250 + Random.Shared.Next(100, 400));
                else
                    break;
            }

            // Task.Delay rejects negative spans, so a deadline that has just passed still gets a
            // short pause before the next check.
            if (wait < TimeSpan.Zero) wait = TimeSpan.FromMilliseconds(200);
            await Task.Delay(wait, ct);
        }
    }

    private void RollWindow()
    {
        // The window is fixed from windowStart, not sliding.
        if (DateTimeOffset.UtcNow - windowStart < TimeSpan.FromMinutes(1)) return;
        windowStart = DateTimeOffset.UtcNow;
        usedWeight = 0;
    }
}
