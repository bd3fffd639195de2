/*
 * Stores the SMTP server, credentials, port and sender address for outgoing e-mail. A new instance
 * gets its own Guid and empty strings, and Port stays zero until it is set.
 */
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Models;

public class SmtpSettings : ISmtpSettings
{
    public SmtpSettings()
    {
        Id = Guid.NewGuid();
        SmtpServer = string.Empty;
        Username = string.Empty;
        Password = string.Empty;
        SendEmailAddress = string.Empty;
    }

    public Guid Id { get; init; }
    public string SmtpServer { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public int Port { get; set; }
    public string SendEmailAddress { get; set; }
    public string ToAddress { get; set; }
    public bool RequiresAuth { get; set; }
    public bool UseSsl { get; set; }
}
