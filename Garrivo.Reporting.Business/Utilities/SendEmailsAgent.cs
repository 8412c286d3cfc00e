/*
 * Sends one plain alert mail saying that the main service has stopped on this machine. The sender
 * address and delivery settings come from the SMTP section of the application configuration. The
 * options are reloaded first so the current alert settings are used.
 */
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Utilities
{
    public static class SendEmailsAgent
    {
        /// <summary>
        /// Mails AlertEmailRecipients that the main service is stopped, when SendServiceStoppedEmail is on.
        /// </summary>
        public static void SendServiceStopEmailIfRequired()
        {
            Option.LoadOptions();
            var recipients = Option.GetOption(OptionEnum.AlertEmailRecipients);
            // Nothing is sent unless the option parses as true and at least one recipient is set.
            if (!Option.GetOption_Bool(OptionEnum.SendServiceStoppedEmail) || string.IsNullOrWhiteSpace(recipients))
            {
                return;
            }
            var text = $"{AppProperties.ServiceDisplayName} is stopped on {Environment.MachineName}";
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var message = new MailMessage { From = new MailAddress(settings.From), Subject = text, Body = text })
            using (var client = new SmtpClient())
            {
                // Mono does not take these two from the configuration itself.
                client.DeliveryMethod = settings.DeliveryMethod;
                client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                // Recipients are separated by semicolons. Empty parts are dropped and the rest are
                // trimmed, so a trailing semicolon or spaces after one still give one address per
                // entry.
                foreach (var recipient in recipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(recipient.Trim());
                }
                client.Send(message);
            }
        }
    }
}
