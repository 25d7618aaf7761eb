/*
 * Carries the notification state that NotificationService.GetStatus reads from its repository.
 */
namespace Application.Models;

public class NotificationStatus
{
    public DateTime LastCheck { get; set; }
    public DateTime LastNotification { get; set; }
    public bool IsLastError { get; set; }
}
