/*
 * SMTP contract with an Id, server, credentials, port and the sender address for outgoing mail.
 */
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces;

public partial interface ISmtpSettings : IId
{
    string SmtpServer { get; set; }
    string Username { get; set; }
    string Password { get; set; }
    int Port { get; set; }
    string SendEmailAddress { get; set; }
}
