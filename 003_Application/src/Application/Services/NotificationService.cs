/*
 * Builds the HTML body of a notification mail from a template file and a list of monitors, and
 * reads the notification status from its repository. The template comes from
 * Templates/Notification.htm under the application base directory. Its [rows] marker is replaced
 * by one table row per monitor, holding code, title, status, info, last report time and deadline.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Models;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Text;

namespace Application.Services;

public class NotificationService : INotificationService
{
    private readonly ILogger<NotificationService> _logger;
    private readonly INotificationRepository _notificationRepository;
    private readonly IFileHandler _fileHandler;

    public NotificationService(ILogger<NotificationService> logger, INotificationRepository notificationRepository, IFileHandler fileHandler)
    {
        _logger = logger;
        _notificationRepository = notificationRepository;
        _fileHandler = fileHandler;
    }

    public async Task<NotificationStatus> GetStatus()
    {
        return await _notificationRepository.GetStatus();
    }

    public string FormatNotificationMailBody(IEnumerable<Monitor> errors)
    {
        var body = _fileHandler.GetFileContent(Path.Combine(AppContext.BaseDirectory, "Templates/Notification.htm"));
        _logger.LogTrace("Fetching mail body: {body}", body);

        StringBuilder builder = new StringBuilder();
        foreach (var error in errors)
        {
            // A cell gets the Bold class when the status is not Ok, or when a deadline is set and
            // has already passed. Otherwise the class attribute is empty.
            var monitorStatusClass = error.Status != MonitorStatus.Ok ? "Bold" : "";
            var nextReportDeadlineClass = error.NextReportDeadline.HasValue && error.NextReportDeadline.Value < DateTime.Now ? "Bold" : "";

            builder.AppendLine("<tr>");
            // Code, title and info are HTML-encoded. The status is an enum and is written in its
            // ToString form.
            builder.AppendLine($"<td>{WebUtility.HtmlEncode(error.Code)}</td>");
            builder.AppendLine($"<td>{WebUtility.HtmlEncode(error.Title)}</td>");
            builder.AppendLine($"<td class='{monitorStatusClass}'>{error.Status}</td>");
            builder.AppendLine($"<td>{WebUtility.HtmlEncode(error.Info)}</td>");
            // A LastReported or NextReportDeadline that is not set leaves its cell empty.
            builder.AppendLine($"<td>{error.LastReported?.ToString("yyyy-MM-dd HH:mm:ss")}</td>");
            builder.AppendLine($"<td class='{nextReportDeadlineClass}'>{error.NextReportDeadline?.ToString("yyyy-MM-dd HH:mm:ss")}</td>");
            builder.AppendLine("</tr>");
        }
        var rows = builder.ToString();
        _logger.LogTrace("Building rows to body: {rows}", rows);
        // Every occurrence of [rows] is replaced. With no monitors, the marker becomes an empty
        // string.
        body = body.Replace("[rows]", rows);
        _logger.LogTrace("Email body: {@body}", body);
        return body;
    }
}
