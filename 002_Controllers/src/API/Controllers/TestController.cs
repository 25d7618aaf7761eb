/*
 * Diagnostic endpoints. DateCalc passes route values to the test service's synchronous date
 * calculation, and Ping returns an empty 200.
 */
using Domain.Models;
using Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("[controller]")]
[Consumes("application/json")]
public class TestController : ControllerBase
{
    private readonly ILogger<TestController> _logger;
    private readonly ITestService _testService;

    public TestController(ILogger<TestController> logger,
        ITestService testService)
    {
        _logger = logger;
        _testService = testService;
    }

    /// <summary>
    /// now must be a path segment the binder can parse as a DateTime; otherwise model validation
    /// fails and a 400 is returned.
    /// </summary>
    [HttpGet("DateCalc/{now}/{code}")]
    public ActionResult DateCalc(DateTime now, string code)
    {
        return Ok(_testService.CalcDate(now, code));
    }

    [HttpGet("Ping")]
    public ActionResult Ping()
    {
        return Ok();
    }
}
