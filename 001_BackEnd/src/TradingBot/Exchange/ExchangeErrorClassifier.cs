using System.Net.Http;
using System.Text.RegularExpressions;

namespace TradingBot.Exchange;

/// <summary>
/// Centralized classification of Binance errors so the scheduler, audit logger,
/// and dashboard surface show a single shared status — instead of every tick
/// failing for a different reason and the symptoms differing by who looks.
/// </summary>
public enum ExchangeErrorKind
{
    /// <summary>Network / 5xx / timeout. Retryable.</summary>
    Transient,
    /// <summary>HTTP 401/403, or -2015 / -2014. Not retryable.</summary>
    Auth,
    /// <summary>HTTP 429/418. Retryable after backoff.</summary>
    RateLimit,
    /// <summary>-1121 / -1116 or other 4xx, exchange rejected the symbol/filter context.</summary>
    Config,
    /// <summary>Cannot classify; treat as terminal.</summary>
    Unknown,
}

public static class ExchangeErrorClassifier
{
    /// <summary>
    /// Classify a thrown exception by inspecting its message and HTTP status.
    /// </summary>
    public static ExchangeErrorKind Classify(Exception ex)
    {
        if (ex is HttpRequestException hre)
        {
            var msg   = hre.Message ?? "";
            var code  = 0;
            // The status is taken from the first standalone three-digit 4xx/5xx number in the
            // message; with none, code stays 0 and only the message text decides.
            var match = Regex.Match(msg, @"\b([45]\d{2})\b");
            if (match.Success) int.TryParse(match.Groups[1].Value, out code);
            return ClassifyHttp(code, msg);
        }

        if (ex is TaskCanceledException || ex is TimeoutException) return ExchangeErrorKind.Transient;
        return ExchangeErrorKind.Unknown;
    }

    /// <summary>Classify an HTTP response given its status code and Binance code body.</summary>
    public static ExchangeErrorKind ClassifyHttp(int status, string body)
    {
        body ??= "";
        // Checked in order: the HTTP status wins over body text, so a 401 whose body names -1121
        // is still Auth.
        if (status == 401 || status == 403) return ExchangeErrorKind.Auth;
        if (status == 429 || status == 418) return ExchangeErrorKind.RateLimit;
        // Any status of 500 or more counts as Transient before the body is inspected.
        if (status >= 500) return ExchangeErrorKind.Transient;
        if (body.Contains("-2015", StringComparison.Ordinal) || body.Contains("-2014", StringComparison.Ordinal) ||
            body.Contains("Invalid API-key", StringComparison.OrdinalIgnoreCase) ||
            body.Contains("API-key format invalid", StringComparison.OrdinalIgnoreCase) ||
            body.Contains("unauthorized", StringComparison.OrdinalIgnoreCase))
            return ExchangeErrorKind.Auth;
        if (body.Contains("-1121", StringComparison.Ordinal) || body.Contains("-1116", StringComparison.Ordinal) ||
            body.Contains("Invalid symbol", StringComparison.OrdinalIgnoreCase))
            return ExchangeErrorKind.Config;
        // A bare "429" or "418" anywhere in the body, including inside other numbers, also counts
        // as a rate limit.
        if (body.Contains("429", StringComparison.Ordinal) || body.Contains("418", StringComparison.Ordinal))
            return ExchangeErrorKind.RateLimit;
        // Timeout wording counts only when no status was found, such as a wrapped network failure.
        if (status == 0 && (body.Contains("timeout", StringComparison.OrdinalIgnoreCase) ||
                            body.Contains("TaskCanceled", StringComparison.OrdinalIgnoreCase)))
            return ExchangeErrorKind.Transient;
        // Any remaining 4xx becomes Config; status 0 or 1xx–3xx with no match falls through to
        // Unknown.
        if (status >= 400 && status < 500) return ExchangeErrorKind.Config;
        return ExchangeErrorKind.Unknown;
    }
}
