/*
 * Plain request-body shapes for sign-in, registration, email verification, password reset, billing
 * checkout, commission levels and user administration; they carry no validation of their own.
 */
namespace TradingBot.Models;

public sealed class LoginRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
}

public sealed class RegisterRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    /// <summary>
    /// Two separate consent flags, both of which default to false.
    /// </summary>
    public bool AcceptedTerms { get; set; }
    public bool AcceptedRisk { get; set; }
    public string? ReferralCode { get; set; }
}

public sealed class VerifyEmailRequest
{
    public string? Token { get; set; }
}

public sealed class ForgotPasswordRequest
{
    public string? Email { get; set; }
}

public sealed class ResetPasswordRequest
{
    public string? Token { get; set; }
    public string? Password { get; set; }
}

public sealed class CheckoutRequest
{
    public string? Interval { get; set; }
}

public sealed class CryptoInvoiceRequest
{
    public string? Interval { get; set; }
    public string? PlanCode { get; set; }
}

public sealed class CommissionLevelRequest
{
    public int Level { get; set; }
    /// <summary>
    /// Percent is a decimal so commission rates keep exact base-ten values.
    /// </summary>
    public decimal Percent { get; set; }
    public bool IsEnabled { get; set; }
}

public sealed class CreateUserRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    public string? Role { get; set; }
}

public sealed class PatchUserRequest
{
    /// <summary>
    /// Nullable, so a patch can omit the active flag, which is distinct from setting it to false.
    /// </summary>
    public bool? IsActive { get; set; }
    public string? Password { get; set; }
}

public sealed class TestEmailRequest
{
    public string? To { get; set; }
}
