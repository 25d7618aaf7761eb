/*
 * Holds the mail server settings and the recipient list. Each string starts as null and Port
 * starts at 0 until they are set.
 */
namespace Application.Models;

public class SmtpConfig
{
    public string Host { get; set; } = null!;
    public int Port { get; set; } = 0;
    public string UserName { get; set; } = null!;
    public string Password { get; set; } = null!;
    public string Sender { get; set; } = null!;
    public string[] AddressesToNotify { get; set; } = null!;
}
