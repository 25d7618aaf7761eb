/*
 * Stores notifications and reads the current notification status through stored procedures on the
 * base connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Models;

namespace Infrastructure.Repositories;
public class NotificationRepository : Repository, INotificationRepository
{
    public NotificationRepository(IEnumerable<DbContextFactory> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<int> Save(string status, string info, DateTime notificationDateTime)
    {
        return await LoadValue<int, object>("Notification_Insert", new { status, info, notificationDateTime });
    }

    public async Task<NotificationStatus> GetStatus()
    {
        // Only the first row is taken; when the procedure returns none, the result is the default
        // of NotificationStatus.
        return (await LoadData<NotificationStatus, object>("Notification_GetStatus", new { })).FirstOrDefault();
    }
}
