/*
 * Accepts monitor reports at the Report route and passes them to MonitorManager, returning that
 * task's result in a 200 response.
 */
using Application.Managers;
using Application.Models;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class ReportController : ControllerBase
{
    private readonly ILogger<ReportController> _logger;
    /// <summary>
    /// The concrete manager class is injected, which resolves because Program registers
    /// MonitorManager itself as transient.
    /// </summary>
    private readonly MonitorManager _monitorManager;

    public ReportController(ILogger<ReportController> logger,
        MonitorManager monitorManager)
    {
        _logger = logger;
        _monitorManager = monitorManager;
    }

    [HttpPost(Name = "ReportMonitor")]
    public ActionResult Report(ValidReport validReport)
    {
        return Ok(_monitorManager.Report(validReport).Result);
    }
}
