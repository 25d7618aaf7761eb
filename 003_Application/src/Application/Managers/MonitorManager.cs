/*
 * Sends a report through the performance check and then awaits the monitor service's result. The
 * check runs first because it can change the report's status and info before the monitor stores
 * it.
 */
using Application.Interfaces;
using Application.Models;
using Microsoft.Extensions.Logging;

namespace Application.Managers;

public class MonitorManager
{
    private readonly ILogger<MonitorManager> _logger;
    private readonly IMonitorService _monitorService;
    private readonly IPerformanceService _performanceService;

    public MonitorManager(ILogger<MonitorManager> logger, IMonitorService monitorService, IPerformanceService performanceService)
    {
        _logger = logger;
        _monitorService = monitorService;
        _performanceService = performanceService;

    }

    public async Task<bool> Report(ValidReport validReport)
    {
        _performanceService.Report(validReport);

        return await _monitorService.Report(validReport);
    }
}
