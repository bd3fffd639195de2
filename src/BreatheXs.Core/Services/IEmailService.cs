/*
 * Sends mail to several recipients and builds HTML bodies for alarm and test messages; a licence
 * e-mail is composed by its own method.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Services;

public interface IEmailService
{
    Task<bool> SendMessageAsync(List<string> toEmailAddresses, string subject, string body);
    string CreateAlarmHtml(IAlarm alarm, IDevice device);
    string CreateTestMessageHtml(string message);
    bool ComposeLicenceEmail(string emailAddress, string subject, string serialNo);
}
