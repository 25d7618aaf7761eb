/*
 * Reads the notification status and builds a mail body from erroring monitors.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface INotificationService
{
    Task<NotificationStatus> GetStatus();
    string FormatNotificationMailBody(IEnumerable<Monitor> errors);
}
