/*
 * Runs one notification pass: it reads monitors with unreported errors, mails them to the
 * configured addresses, and records the outcome in the notification log, or logs a "Checked" entry
 * when there are none. It then clears old errors. Async repository calls are blocked on with
 * Result and Wait, so the pass runs synchronously.
 */
using Application.Interfaces;
using Application.Models;
using Microsoft.Extensions.Logging;

namespace Application.Managers;


public class NotificationManager
{
    private readonly ILogger<NotificationManager> _logger;
    private readonly INotificationService _notificationService;
    private readonly IMonitorRepository _monitorRepository;
    private readonly INotificationRepository _notificationRepository;
    private readonly IMailHandler _mailHandler;
    private readonly SmtpConfig _smtpConfig;

    public NotificationManager(
        ILogger<NotificationManager> logger,
        INotificationService notificationService,
        IMonitorRepository monitorRepository,
        INotificationRepository notificationRepository, 
        IMailHandler mailHandler,
        SmtpConfig smtpConfig)
    {
        _logger = logger;
        _notificationService = notificationService;
        _monitorRepository = monitorRepository;
        _notificationRepository = notificationRepository;
        _mailHandler = mailHandler;
        _smtpConfig = smtpConfig;
    }


    /// <summary>
    /// If GetNewErrors throws, Result rethrows it wrapped in an AggregateException, and neither the
    /// save nor the clear runs.
    /// </summary>
    public void CheckForErrors()
    {
        _logger.LogInformation("Starting {Name}", GetType().Name);
        
        // Check for unreported errors
        var errors = _monitorRepository.GetNewErrors().Result;
        if (errors.Any())
        {
            // Report the errors by emailing them to designated recipients
            ReportErrors(errors);
        }
        else
        {
            // Save a "hey I'm still here" note (so other services don't fail when they cannot reach me)
            _notificationRepository.Save("Checked", "", DateTime.Now).Wait();
        }
        
        // Clear old, resolved errors
        _monitorRepository.ClearOldErrors().Wait();
    }


    /// <summary>
    /// Only a successful send leads to the "Reported" entry and to the ids being marked, so after a
    /// failed send the monitors stay unmarked.
    /// </summary>
    public void ReportErrors(IEnumerable<Domain.Models.Monitor> errors)
    {
        try
        {
            _logger.LogInformation("Reporting errors: {@errors}", errors);
        
            var subject = "SolidBoard - Notification";
            var body = _notificationService.FormatNotificationMailBody(errors);
            // A false return exits quietly, with no log entry saved, unlike an exception.
            if (!_mailHandler.SendMail(_smtpConfig.AddressesToNotify, subject, body)) return;
            
            // Save that I've notified
            _notificationRepository.Save("Reported", $"Reported {errors.Count()} monitors", DateTime.Now).Wait();

            // Save that each error has been reported
            _monitorRepository.SaveNewErrors(errors.Select(x => x.Id).ToArray()).Wait();
        }
        catch (Exception)
        {
            // An exception thrown by the Save below escapes to CheckForErrors and skips
            // ClearOldErrors.
            _logger.LogError("Couldn't send report");
            
            // Save that reporting failed
            _notificationRepository.Save("Error", "Couldn't send report", DateTime.Now).Wait();
        }
    }
}
