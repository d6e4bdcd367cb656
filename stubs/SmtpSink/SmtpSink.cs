// Stand-in for an SMTP server (the mail relay that 001_BackEnd/src/TradingBot/Security/MailSender.cs
// sends through): it accepts plain SMTP on loopback (EHLO/HELO, AUTH PLAIN/LOGIN accepted from anyone,
// MAIL, RCPT, DATA, RSET, NOOP, QUIT), delivers nothing and keeps every message it receives, in
// memory and written to the console, so verify and reset mails can be read.
// Start: dotnet run --project stubs/SmtpSink -- 2525
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.SmtpSink;

public sealed record SmtpMessage(string From, IReadOnlyList<string> To, string Data);

public sealed class SmtpSink : IDisposable
{
    private readonly TcpListener listener;
    private readonly CancellationTokenSource stop = new();
    private readonly List<SmtpMessage> messages = [];

    public static async Task Main(string[] args)
    {
        using var sink = new SmtpSink(args.Length > 0 ? int.Parse(args[0]) : 2525);
        Console.WriteLine($"SMTP sink on 127.0.0.1:{sink.Port}");
        await Task.Delay(Timeout.Infinite);
    }

    public SmtpSink(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public IReadOnlyList<SmtpMessage> Messages { get { lock (messages) return messages.ToList(); } }

    public void Dispose()
    {
        stop.Cancel();
        listener.Stop();
    }

    private async Task AcceptAsync()
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(stop.Token); }
            catch (Exception) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        using var stream = client.GetStream();
        using var reader = new StreamReader(stream, Encoding.UTF8);
        await using var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
        await writer.WriteLineAsync("220 localhost SMTP sink");
        string? from = null;
        var to = new List<string>();
        while (await reader.ReadLineAsync() is { } line)
        {
            var verb = line.Split(' ', 2)[0].ToUpperInvariant();
            switch (verb)
            {
                case "EHLO":
                    await writer.WriteLineAsync("250-localhost\r\n250-AUTH PLAIN LOGIN\r\n250 8BITMIME");
                    break;
                case "HELO": case "NOOP":
                    await writer.WriteLineAsync("250 OK");
                    break;
                case "AUTH":
                    // AUTH LOGIN asks for the user and password; AUTH PLAIN may carry them inline.
                    var parts = line.Split(' ');
                    if (parts.Length > 1 && parts[1].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        for (var prompt = parts.Length > 2 ? 1 : 0; prompt < 2; prompt++)
                        {
                            await writer.WriteLineAsync(prompt == 0 ? "334 VXNlcm5hbWU6" : "334 UGFzc3dvcmQ6");
                            await reader.ReadLineAsync();
                        }
                    }
                    else if (parts.Length == 2)
                    {
                        await writer.WriteLineAsync("334 ");
                        await reader.ReadLineAsync();
                    }
                    await writer.WriteLineAsync("235 Authentication successful");
                    break;
                case "MAIL":
                    from = line[(line.IndexOf(':') + 1)..].Trim().Trim('<', '>');
                    to.Clear();
                    await writer.WriteLineAsync("250 OK");
                    break;
                // Commands are taken in any order: RCPT or DATA before MAIL gets a success reply
                // here. An SMTP server that follows the standard answers 503 bad sequence.
                case "RCPT":
                    to.Add(line[(line.IndexOf(':') + 1)..].Trim().Trim('<', '>'));
                    await writer.WriteLineAsync("250 OK");
                    break;
                case "DATA":
                    await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                    var data = new StringBuilder();
                    while (await reader.ReadLineAsync() is { } dataLine && dataLine != ".")
                        data.AppendLine(dataLine.StartsWith("..") ? dataLine[1..] : dataLine);
                    var message = new SmtpMessage(from ?? "", to.ToList(), data.ToString());
                    lock (messages) messages.Add(message);
                    Console.WriteLine($"--- mail from {message.From} to {string.Join(", ", message.To)}\n{message.Data}");
                    await writer.WriteLineAsync("250 OK: queued");
                    break;
                case "RSET":
                    from = null;
                    to.Clear();
                    await writer.WriteLineAsync("250 OK");
                    break;
                case "QUIT":
                    await writer.WriteLineAsync("221 Bye");
                    return;
                default:
                    await writer.WriteLineAsync("502 Command not implemented");
                    break;
            }
        }
    }
}
