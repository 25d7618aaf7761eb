/*
 * Sends one mail to several receivers; NotificationManager treats false as not sent.
 */
namespace Application.Interfaces;

public interface IMailHandler
{
    bool SendMail(string[] receivers, string subject, string body);
}
