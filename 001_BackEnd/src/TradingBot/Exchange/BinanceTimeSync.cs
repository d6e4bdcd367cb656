namespace TradingBot.Exchange;

/// <summary>
/// Tracks per-environment local-vs-Binance clock offset. Positive = local clock
/// behind server.
/// </summary>
public sealed class BinanceTimeSync
{
    private long offsetLiveMs;
    private long offsetTestnetMs;

    /// <summary>
    /// Both offsets start at zero, so NowMs returns the plain local clock for an environment until
    /// its first refresh.
    /// </summary>
    public long OffsetMs(bool sandbox)
        => Interlocked.Read(ref sandbox ? ref offsetTestnetMs : ref offsetLiveMs);

    /// <summary>Local UTC now + cached Binance offset, suitable for signed requests.</summary>
    public long NowMs(bool sandbox) => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + OffsetMs(sandbox);

    public void SetOffsetMs(bool sandbox, long offset)
    {
        if (sandbox) Interlocked.Exchange(ref offsetTestnetMs, offset);
        else Interlocked.Exchange(ref offsetLiveMs, offset);
    }

    /// <summary>
    /// Example: local 1000 before and 1040 after, server 1100, so the midpoint is 1020 and the
    /// stored offset is +80.
    /// </summary>
    public async Task RefreshAsync(BinanceFuturesClient client, bool sandbox, CancellationToken ct = default)
    {
        var localBefore = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var serverMs = await client.GetServerTimeAsync(sandbox, ct);
        var localAfter = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Midpoint approximation: assumes symmetric network delay.
        var localMid = (localBefore + localAfter) / 2;
        SetOffsetMs(sandbox, serverMs - localMid);
    }

    public async Task RefreshAllAsync(BinanceFuturesClient client, CancellationToken ct = default)
    {
        // Each environment refreshes independently; a failure keeps that environment's previous
        // offset and does not stop the other refresh.
        try { await RefreshAsync(client, sandbox: false, ct); } catch { /* ignore */ }
        try { await RefreshAsync(client, sandbox: true, ct); } catch { /* ignore */ }
    }
}
