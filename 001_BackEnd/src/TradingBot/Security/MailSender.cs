/*
 * Sends plain-text mail through SMTP or, when SMTP settings are incomplete, through the Resend
 * HTTP API. The constructor reads each setting once from the EmailSettings configuration section
 * and from environment variables. SendAsync and SendTestEmailAsync pick a transport on each call,
 * and SMTP takes priority whenever server, username and password are all present. Both transports
 * catch their own exceptions and return an (Ok, Error) pair instead of throwing. SendAsync also
 * keeps that error in LastError, and failed or unconfigured sends print the message to the
 * console.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace TradingBot.Security;

public sealed class MailSender
{
    private readonly string? smtpServer;
    /// <summary>
    /// These defaults are kept when the configured port or SSL value is missing or does not parse.
    /// </summary>
    private readonly int smtpPort = 587;
    private readonly string? smtpUsername;
    private readonly string? smtpPassword;
    private readonly string fromEmail;
    private readonly string fromName;
    private readonly bool enableSsl = true;
    
    private readonly string? resendApiKey;
    /// <summary>
    /// One client per MailSender instance, used only for Resend requests.
    /// </summary>
    private readonly HttpClient http = new();

    public MailSender(IConfiguration? configuration = null)
    {
        var section = configuration?.GetSection("EmailSettings");

        // Candidates are listed in priority order. For the server, username, password, sender and
        // API key, the configuration section comes before the environment variable.
        smtpServer = EnvFile.FirstNonEmpty(new[] { section?["SmtpServer"], Environment.GetEnvironmentVariable("SMTP_SERVER") });
        // Port and SSL flag reverse that order: SMTP_PORT and SMTP_ENABLE_SSL are listed ahead of
        // the section values.
        var portStr = EnvFile.FirstNonEmpty(new[] { Environment.GetEnvironmentVariable("SMTP_PORT"), section?["SmtpPort"] });
        if (int.TryParse(portStr, out var port))
            smtpPort = port;
            
        smtpUsername = EnvFile.FirstNonEmpty(new[] { section?["SmtpUsername"], Environment.GetEnvironmentVariable("SMTP_USERNAME") });
        smtpPassword = EnvFile.FirstNonEmpty(new[] { section?["SmtpPassword"], Environment.GetEnvironmentVariable("SMTP_PASSWORD") });
        // The SMTP username is the last candidate for the sender address before the fixed
        // fallback.
        fromEmail = EnvFile.FirstNonEmpty(new[] { section?["FromEmail"], Environment.GetEnvironmentVariable("MAIL_FROM"), smtpUsername }) ?? "noreply@mailer.example";
        fromName = EnvFile.FirstNonEmpty(new[] { section?["FromName"], Environment.GetEnvironmentVariable("MAIL_FROM_NAME") }) ?? "PelvoVo";
        var ssl = EnvFile.FirstNonEmpty(new[] { Environment.GetEnvironmentVariable("SMTP_ENABLE_SSL"), section?["EnableSsl"] });
        if (bool.TryParse(ssl, out var enabled))
            enableSsl = enabled;
            
        resendApiKey = EnvFile.FirstNonEmpty(new[] { section?["ResendApiKey"], Environment.GetEnvironmentVariable("RESEND_API_KEY") });
    }

    /// <summary>
    /// All three values must be present; a server alone does not count.
    /// </summary>
    public bool IsSmtpConfigured =>
        !string.IsNullOrWhiteSpace(smtpServer) && !string.IsNullOrWhiteSpace(smtpUsername) && !string.IsNullOrWhiteSpace(smtpPassword);

    public bool IsResendConfigured =>
        !string.IsNullOrWhiteSpace(resendApiKey);

    public bool IsConfigured => IsSmtpConfigured || IsResendConfigured;

    public string FromName => !string.IsNullOrWhiteSpace(fromName) ? fromName : "PelvoVo";

    /// <summary>A short user-facing reason for the most recent send failure (null after a success).</summary>
    public string? LastError { get; private set; }

    /// <summary>Send a mail. Returns true on a successful handoff to the mail provider.</summary>
    public async Task<bool> SendAsync(string to, string subject, string text, CancellationToken ct = default)
    {
        // With no provider, the recipient, subject and body are only printed to the console and
        // false is returned.
        if (!IsConfigured)
        {
            LastError = "No email provider configured (SMTP or Resend).";
            Console.WriteLine($"Mail (not sent) to {to}: {subject}\n{text}");
            return false;
        }

        // SMTP wins when both providers are configured. Resend is not tried as a fallback when
        // SMTP fails.
        if (IsSmtpConfigured)
        {
            var (ok, err) = await SendSmtpAsync(to, subject, text, ct);
            LastError = err;
            return ok;
        }
        else if (IsResendConfigured)
        {
            var (ok, err) = await SendResendAsync(to, subject, text, ct);
            LastError = err;
            return ok;
        }
        
        return false;
    }

    /// <summary>Send a test email and report the outcome to the caller.</summary>
    public async Task<(bool Ok, string? Error)> SendTestEmailAsync(string to, CancellationToken ct = default)
    {
        // Unlike SendAsync, this path leaves LastError unchanged and prints nothing when
        // unconfigured.
        if (!IsConfigured)
            return (false, "Email is not configured. Check EmailSettings in appsettings.json or SMTP environment variables.");
        
        var subject = "Test Email from " + FromName;
        var text = $"This is a test email sent from {FromName} trading platform at {DateTimeOffset.UtcNow:u} UTC.\n\nYour SMTP configuration is active and working!";
        
        // The else branch runs only when Resend is configured, since IsConfigured held and SMTP
        // did not.
        if (IsSmtpConfigured)
        {
            var (ok, err) = await SendSmtpAsync(to, subject, text, ct);
            return (ok, err);
        }
        else
        {
            var (ok, err) = await SendResendAsync(to, subject, text, ct);
            return (ok, err);
        }
    }

    private async Task<(bool Ok, string? Error)> SendSmtpAsync(string to, string subject, string text, CancellationToken ct)
    {
        try
        {
            using var client = new SmtpClient(smtpServer, smtpPort)
            {
                EnableSsl = enableSsl,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(smtpUsername, smtpPassword),
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Timeout = 15000 // 15 seconds timeout
            };

            // A sender already in "Name <address>" form is parsed as it is. Otherwise the display
            // name is attached when present.
            using var message = new MailMessage
            {
                From = (fromEmail.Contains('<') && fromEmail.Contains('>')) 
                    ? new MailAddress(fromEmail) 
                    : (!string.IsNullOrWhiteSpace(fromName) ? new MailAddress(fromEmail, fromName) : new MailAddress(fromEmail)),
                Subject = subject,
                Body    = text,
                IsBodyHtml = false
            };
            message.To.Add(to);

            await client.SendMailAsync(message, ct);
            Console.WriteLine($"[MailSender] Email successfully delivered via SMTP to {to}: {subject}");
            return (true, null);
        }
        catch (Exception ex)
        {
            // The inner exception's message is appended when there is one, so the caller sees both
            // layers of the failure.
            var errMsg = ex.InnerException != null ? $"{ex.Message} (Inner: {ex.InnerException.Message})" : ex.Message;
            Console.Error.WriteLine($"[MailSender] SMTP error sending to {to}: {errMsg}");
            Console.WriteLine($"Mail fallback (not sent) to {to}: {subject}\n{text}");
            return (false, errMsg);
        }
    }

    private async Task<(bool Ok, string? Error)> SendResendAsync(string to, string subject, string text, CancellationToken ct)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "https://api.resend.com/emails");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", resendApiKey);
            
            // Resend takes the sender as one string, so a bare address is wrapped as "fromName
            // <address>". A value already containing '<' is passed through unchanged.
            var fromStr = fromEmail.Contains('<') ? fromEmail : $"{fromName} <{fromEmail}>";
            
            // The JSON body uses lowercase keys from the anonymous type, and the single recipient
            // is sent as an array.
            request.Content = new StringContent(JsonSerializer.Serialize(new
            {
                from = fromStr,
                to = new[] { to },
                subject = subject,
                text = text
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await http.SendAsync(request, ct);
            // A non-success status returns the status code and the raw response body as the error.
            // No exception is thrown for it.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                var err = $"Resend failed ({(int)response.StatusCode}): {body}";
                Console.WriteLine("[MailSender] " + err);
                return (false, err);
            }
            return (true, null);
        }
        catch (Exception ex)
        {
            var err = "Resend error: " + ex.Message;
            Console.Error.WriteLine("[MailSender] " + err);
            Console.WriteLine($"Mail fallback (not sent) to {to}: {subject}\n{text}");
            return (false, err);
        }
    }
}
