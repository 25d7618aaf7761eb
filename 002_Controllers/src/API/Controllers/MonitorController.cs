/*
 * Serves monitors and their history at the Monitor route. Each action forwards its input to the
 * monitor service and returns the finished task's result, so every request waits synchronously on
 * the service call.
 */
using Application.Interfaces;
using Application.Managers;
using Application.Models;
using Domain.Models;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class MonitorController : ControllerBase
{
    private readonly ILogger<MonitorController> _logger;
    private readonly IMonitorService _monitorService;

    public MonitorController(ILogger<MonitorController> logger,
        IMonitorService monitorService)
    {
        _logger = logger;
        _monitorService = monitorService;
    }

    /// <summary>
    /// The return type is fully qualified so that the domain Monitor type is used rather than
    /// another type of that name in scope.
    /// </summary>
    [HttpGet(Name = "GetMonitor")]
    public IEnumerable<Domain.Models.Monitor> Get()
    {
        return _monitorService.GetMonitor().Result;
    }

    /// <summary>
    /// Here monitorId comes from the URL path, e.g. GET Monitor/GetHistory/5, unlike the
    /// query-string ids on other actions.
    /// </summary>
    [HttpGet("GetHistory/{monitorId}")]
    public IEnumerable<MonitorHistory> GetHistory(int monitorId)
    {
        return _monitorService.GetHistory(monitorId).Result;
    }

    [HttpPost(Name = "CreateMonitor")]
    public ActionResult Create(ValidMonitor validMonitor)
    {
        return Ok(_monitorService.AddMonitor(validMonitor).Result);
    }

    [HttpPut(Name = "ChangeMonitor")]
    public ActionResult Change(ValidMonitorUpdate monitor)
    {
        return Ok(_monitorService.ChangeMonitor(monitor).Result);
    }

    [HttpDelete(Name = "DeleteMonitor")]
    public ActionResult Delete(int id)
    {
        return Ok(_monitorService.DeleteMonitor(id).Result);
    }
}
