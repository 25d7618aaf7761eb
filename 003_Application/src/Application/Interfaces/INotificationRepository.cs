/*
 * Stores notification entries as status, info and date, and reads the current status.
 */
using Application.Models;

namespace Application.Interfaces;

public interface INotificationRepository
{
    Task<int> Save(string status, string info, DateTime notificationDate);
    Task<NotificationStatus> GetStatus();
}
