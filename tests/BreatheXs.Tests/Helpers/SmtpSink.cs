/*
 * Runs a small SMTP server on a loopback port the OS picks, so mail-sending code can be pointed at
 * Port and its mail read back from Messages. An accept loop hands each connection to its own task.
 * Each task keeps its own sender and recipients, and only the queue is shared between them, which
 * is why it is concurrent. Dispose stops the listener, which makes the pending accept throw and
 * ends the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BreatheXs.Tests.Helpers;

/// <summary>
/// A minimal SMTP server on a free loopback port: answers EHLO/HELO, MAIL, RCPT, DATA, RSET, NOOP and QUIT
/// and records each message it accepts. No authentication, no TLS.
/// </summary>
public sealed class SmtpSink : IDisposable
{
    public sealed record Message(string From, IReadOnlyList<string> To, string Data);

    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public int Port { get; }

    public ConcurrentQueue<Message> Messages { get; } = new();

    public SmtpSink()
    {
        _listener.Start();
        // Port 0 lets the OS choose; the real port is known only after Start.
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // stopped
            _ = Task.Run(() => ServeClientAsync(client));
        }
    }

    private async Task ServeClientAsync(TcpClient client)
    {
        using var _ = client;
        using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        using var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        string from = string.Empty;
        var to = new List<string>();
        try
        {
            await writer.WriteLineAsync("220 localhost SmtpSink");
            for (string? line; (line = await reader.ReadLineAsync()) != null;)
            {
                // Splitting on space and colon turns "MAIL FROM:<a@b>" into MAIL.
                string verb = line.Split(' ', ':')[0].ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO" or "HELO": await writer.WriteLineAsync("250 localhost"); break;
                    // MAIL starts a new envelope, so recipients from an earlier message are
                    // dropped.
                    case "MAIL": from = Address(line); to.Clear(); await writer.WriteLineAsync("250 OK"); break;
                    case "RCPT": to.Add(Address(line)); await writer.WriteLineAsync("250 OK"); break;
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        // Reading stops at a lone dot. A line starting with a dot loses one, so
                        // "..x" is stored as ".x". Each kept line gets CRLF back, including the
                        // last.
                        for (string? row; (row = await reader.ReadLineAsync()) != null && row != ".";)
                            data.Append(row.StartsWith('.') ? row[1..] : row).Append("\r\n");
                        // The recipients are copied, so later RCPT commands on this connection do
                        // not change a recorded message.
                        Messages.Enqueue(new Message(from, [.. to], data.ToString()));
                        await writer.WriteLineAsync("250 OK queued");
                        break;
                    case "RSET" or "NOOP": await writer.WriteLineAsync("250 OK"); break;
                    case "QUIT": await writer.WriteLineAsync("221 Bye"); return;
                    default: await writer.WriteLineAsync("502 Command not implemented"); break;
                }
            }
        }
        catch (IOException)
        {
            // The client closed the connection.
        }
    }

    private static string Address(string line)
    {
        int start = line.IndexOf('<'), end = line.IndexOf('>');
        // "RCPT TO:<x@y>" gives x@y. Without angle brackets, "MAIL FROM: x@y" gives the trimmed
        // text after the first colon, x@y. With no colon either, the whole line is trimmed.
        return start >= 0 && end > start ? line[(start + 1)..end] : line[(line.IndexOf(':') + 1)..].Trim();
    }

    public void Dispose() => _listener.Stop();
}
