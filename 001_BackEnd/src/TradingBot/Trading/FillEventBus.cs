using System.Collections.Concurrent;
using System.Threading;

namespace TradingBot.Trading;

/// <summary>
/// Barramento de eventos de fill por conta (chave API seccionada + símbolo),
/// alimentado pela leitura de ORDER_TRADE_UPDATE do User Data Stream. O runner
/// de ladder pluralizada se inscreve para acordar IMEDIATAMENTE quando o SL
/// dispara, em vez de esperar o polling — cortando a janela em que a posição
/// desprotegida continua se movendo contra. Polling
/// continua só como fallback (stream caído).
/// </summary>
public sealed class FillEventBus
{
    /// <summary>
    /// At most one waiter per account and symbol. A newer WaitForFillAsync replaces the older
    /// entry, so the replaced wait can only end by timeout or cancellation.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> waiters =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Symbol case is ignored; the fingerprint is matched exactly.
    /// </summary>
    private static string Key(string fingerprint, string symbol) => $"{fingerprint}:{symbol.ToUpperInvariant()}";

    public void PublishFill(string apiKeyFingerprint, string symbol, string orderId, string status)
    {
        // Só FILLED acorda (PARTIALLY_FILLED ainda é parcial).
        if (!status.Equals("FILLED", StringComparison.OrdinalIgnoreCase)) return;
        // Removing the entry before completing it means one fill wakes a waiter at most once.
        if (waiters.TryRemove(Key(apiKeyFingerprint, symbol), out var tcs))
        {
            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// Aguarda um FILLED da conta+símbolo, no máximo <paramref name="timeout"/>
    /// ou até <paramref name="ct"/> cancelar. Retorna true se o fill chegou
    /// — o chamador revalida a posição.
    /// </summary>
    public async Task<bool> WaitForFillAsync(string apiKeyFingerprint, string symbol, TimeSpan timeout, CancellationToken ct)
    {
        var key = Key(apiKeyFingerprint, symbol);
        // Asynchronous continuations keep the publisher's stream-reading thread from running the
        // waiter's code inline.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        waiters[key] = tcs;
        try
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            linked.CancelAfter(timeout);
            // Timeout and caller cancellation both resolve to false rather than throwing.
            await using var reg = linked.Token.Register(() => tcs.TrySetResult(false));
            return await tcs.Task;
        }
        finally
        {
            // Removes the key even if a newer waiter has replaced this one, which would leave that
            // newer wait unable to see a fill.
            waiters.TryRemove(key, out _);
        }
    }
}
