/*
 * Groups exchange errors into authentication, rate-limit, transient, configuration and unknown
 * kinds.
 */
namespace TradingBot.Exchange
{
    public enum ExchangeErrorKind { Auth, RateLimit, Transient, Config, Unknown }
}
