/*
 * Exposes create, list, update and delete for collectors at the Collector route. Each action
 * passes its input to the collector service and reads Result, so it waits for the service task to
 * finish before replying.
 */
using Domain.Models;
using Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class CollectorController : ControllerBase
{
    private readonly ILogger<CollectorController> _logger;
    private readonly ICollectorService _collectorService;

    public CollectorController(ILogger<CollectorController> logger,
        ICollectorService collectorService)
    {
        _logger = logger;
        _collectorService = collectorService;
    }

    [HttpPost(Name = "CreateCollector")]
    public ActionResult Create(ValidCollector collector)
    {
        return Ok(_collectorService.AddCollector(collector).Result);
    }

    /// <summary>
    /// monitorId is a simple parameter that is not in the route, so it binds from the query string,
    /// e.g. GET Collector?monitorId=3; id in Delete binds the same way.
    /// </summary>
    [HttpGet(Name = "GetCollectors")]
    public IEnumerable<Collector> Get(int monitorId)
    {
        return _collectorService.GetCollectors(monitorId).Result;
    }

    [HttpPut(Name = "ChangeCollector")]
    public ActionResult Change(ValidCollectorUpdate collector)
    {
        return Ok(_collectorService.ChangeCollector(collector).Result);
    }

    [HttpDelete(Name = "DeleteCollector")]
    public ActionResult Delete(int id)
    {
        return Ok(_collectorService.DeleteCollector(id).Result);
    }
}
