/*
 * Sends one UTF-8 HTML message per call through the SMTP server, credentials and sender address
 * held in the injected SmtpConfig, and reports success as a bool.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Text;
using Application.Interfaces;
using Application.Models;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Handlers;
public class MailHandler : IMailHandler
{
    private readonly ILogger<MailHandler> _logger;
    private readonly SmtpConfig _smtpConfig;

    public MailHandler(ILogger<MailHandler> logger, SmtpConfig smtpConfig)
    {
        _logger = logger;
        _smtpConfig = smtpConfig;
    }

    public bool SendMail(string[] receivers, string subject, string body)
    {
        bool result = false;
        // The using block disposes the client and the finally disposes the message, so both are
        // released whether or not Send throws.
        using (var smtpClient = new SmtpClient(_smtpConfig.Host, _smtpConfig.Port))
        {
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new NetworkCredential(_smtpConfig.UserName, _smtpConfig.Password);

            var mail = new MailMessage();
            mail.From = new MailAddress(_smtpConfig.Sender, "", Encoding.UTF8);

            // A malformed sender or receiver address throws from MailAddress here, outside the
            // try, so it reaches the caller instead of producing false.
            foreach (var receiver in receivers)
                mail.To.Add(new MailAddress(receiver, "", Encoding.UTF8));

            mail.IsBodyHtml = true;
            mail.Body = body;
            mail.BodyEncoding = Encoding.UTF8;
            mail.Subject = subject;
            mail.SubjectEncoding = Encoding.UTF8;
            try
            {
                smtpClient.Send(mail);
                result = true;
            }
            catch (Exception ex)
            {
                // A failed send is logged with the inner exception's message when there is one,
                // else the outer message, and result stays false.
                _logger.LogError(ex.InnerException?.Message ?? ex.Message);
            }
            finally
            {
                mail.Dispose();
            }
        }

        return result;
    }
}
