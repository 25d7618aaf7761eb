/*
 * Offers one parameterless GET endpoint at the Notification route that returns the notification
 * service's status object. The action waits on the service task, and the framework serializes the
 * result as JSON.
 */
using Application.Interfaces;
using Application.Managers;
using Application.Models;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class NotificationController : ControllerBase
{
    private readonly ILogger<NotificationController> _logger;
    private readonly INotificationService _notificationService;

    public NotificationController(ILogger<NotificationController> logger,
        INotificationService notificationService)
    {
        _logger = logger;
        _notificationService = notificationService;
    }

    [HttpGet(Name = "GetNotificationStatus")]
    public NotificationStatus Get()
    {
        return _notificationService.GetStatus().Result;
    }
}
