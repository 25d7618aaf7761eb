/*
 * Manages performance settings for monitors at the Performance route: create, read one by monitor,
 * list past results, update and delete. Each action hands its input to the performance service and
 * waits on the returned task before answering.
 */
using Application.Interfaces;
using Domain.Models;
using Microsoft.AspNetCore.Mvc;
using Application.Models;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class PerformanceController : ControllerBase
{
    private readonly ILogger<PerformanceController> _logger;
    private readonly IPerformanceService _performanceService;

    public PerformanceController(ILogger<PerformanceController> logger,
        IPerformanceService performanceService)
    {
        _logger = logger;
        _performanceService = performanceService;
    }

    [HttpPost(Name = "CreatePerformance")]
    public ActionResult Create(ValidPerformance validPerformance)
    {
        return Ok(_performanceService.AddPerformance(validPerformance).Result);
    }
    /// <summary>
    /// Returns a single Performance for the monitor, with monitorId taken from the query string,
    /// e.g. GET Performance?monitorId=5.
    /// </summary>
    [HttpGet(Name = "GetPerformance")]
    public Performance Get(int monitorId)
    {
        return _performanceService.GetPerformance(monitorId).Result;
    }
    /// <summary>
    /// The path segment keeps this GET distinct from the unparameterised Get route on the same
    /// controller.
    /// </summary>
    [HttpGet("GetResults/{monitorId}")]
    public IEnumerable<PerformanceHistory> GetResults(int monitorId)
    {
        return _performanceService.GetResults(monitorId).Result;
    }

    [HttpPut(Name = "ChangePerformance")]
    public ActionResult Change(ValidPerformanceUpdate performance)
    {
        return Ok(_performanceService.ChangePerformance(performance).Result);
    }

    [HttpDelete(Name = "DeletePerformance")]
    public ActionResult Delete(int id)
    {
        return Ok(_performanceService.DeletePerformance(id).Result);
    }
}
