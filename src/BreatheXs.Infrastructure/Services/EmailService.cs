using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Jalmebex.Particulates.Interfaces;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using MimeKit;

namespace BreatheXs.Infrastructure.Services
{
    public class EmailService : IEmailService
    {
        #region Private

        private readonly ISmtpService _smtpService;
        private readonly ILogger<EmailService> _logger;

        #endregion

        public EmailService(ISmtpService smtpService, ILogger<EmailService> logger)
        {
            _smtpService = smtpService;
            _logger = logger;
        }

        /// <summary>
        /// Sends an HTML message to each address through the SMTP settings stored in the database.
        /// </summary>
        /// <param name="toEmailAddresses">The recipients.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The HTML body.</param>
        /// <returns>True once the message is sent.</returns>
        public async Task<bool> SendMessageAsync(List<string> toEmailAddresses, string subject, string body)
        {
            try
            {
                ISmtpSettings settings = await _smtpService.GetAsync();

                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(settings.SendEmailAddress));
                message.To.AddRange(toEmailAddresses.Select(MailboxAddress.Parse));
                message.Subject = subject;
                message.Body = new TextPart("html") { Text = body };

                using var client = new SmtpClient();
                await client.ConnectAsync(settings.SmtpServer, settings.Port, settings.UseSsl ? SecureSocketOptions.Auto : SecureSocketOptions.None);
                if (settings.RequiresAuth)
                    await client.AuthenticateAsync(settings.Username, settings.Password);
                await client.SendAsync(message);
                await client.DisconnectAsync(true);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(SendMessageAsync));
                throw;
            }
        }

        /// <summary>
        /// Builds the HTML body of an alarm message for the device.
        /// </summary>
        /// <param name="alarm">The alarm.</param>
        /// <param name="device">The device.</param>
        /// <returns>The HTML body.</returns>
        public string CreateAlarmHtml(IAlarm alarm, IDevice device)
        {
            try
            {
                var html = new StringBuilder();
                html.Append($"<h3>Alarm: {WebUtility.HtmlEncode(device.Name)} ({WebUtility.HtmlEncode(device.SerNo)})</h3>");
                html.Append("<table>");
                html.Append($"<tr><td>Location</td><td>{WebUtility.HtmlEncode(device.Location)}</td></tr>");
                html.Append($"<tr><td>Sensor</td><td>{WebUtility.HtmlEncode(alarm.SensorName)}</td></tr>");
                html.Append($"<tr><td>Started</td><td>{alarm.Timestamp:yyyy-MM-dd HH:mm:ss}</td></tr>");
                html.Append($"<tr><td>Setpoint</td><td>{alarm.Setpoint}</td></tr>");
                html.Append($"<tr><td>Reading</td><td>{alarm.Reading}</td></tr>");
                html.Append("</table>");

                return html.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(CreateAlarmHtml));
                throw;
            }
        }

        /// <summary>
        /// Builds the HTML body of a test message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The HTML body.</returns>
        public string CreateTestMessageHtml(string message)
        {
            try
            {
                return $"<h3>Test message</h3><p>{WebUtility.HtmlEncode(message)}</p>";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(CreateTestMessageHtml));
                throw;
            }
        }

        /// <summary>
        /// Opens a new mail to the address, with the subject and serial number, in the system's mail program.
        /// </summary>
        /// <param name="emailAddress">The address.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="serialNo">The serial number.</param>
        /// <returns>True once the mail program is started.</returns>
        public bool ComposeLicenceEmail(string emailAddress, string subject, string serialNo)
        {
            try
            {
                string mailto = $"mailto:{emailAddress}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString($"Serial number: {serialNo}")}";
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo(mailto)
                    {
                        UseShellExecute = true
                    }
                };
                p.Start();

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(ComposeLicenceEmail));
                throw;
            }
        }
    }
}
