/*
 * Passes the create, read, update, delete and report calls for monitors to the monitor repository,
 * unpacking each validated model into separate arguments.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Models;
using Microsoft.Extensions.Logging;

namespace Application.Services;

public class MonitorService : IMonitorService
{
    private readonly ILogger<MonitorService> _logger;
    private readonly IMonitorRepository _monitorRepository;

    public MonitorService(ILogger<MonitorService> logger, IMonitorRepository monitorRepository)
    {
        _logger = logger;
        _monitorRepository = monitorRepository;
    }

    public async Task<int> AddMonitor(ValidMonitor validMonitor)
    {
        _logger.LogTrace("Add monitor {@validMonitor}", validMonitor);
        return await _monitorRepository.AddMonitor(validMonitor.Code, validMonitor.Title, validMonitor.Description);
    }

    public async Task<IEnumerable<Monitor>> GetMonitor()
    {
        return await _monitorRepository.GetMonitor();
    }

    public async Task<IEnumerable<MonitorHistory>> GetHistory(int monitorId)
    {
        return await _monitorRepository.GetHistory(monitorId);
    }

    /// <summary>
    /// The repository receives the code, status and info, the current time as the reporting time,
    /// the deadline and the percentage.
    /// </summary>
    public async Task<bool> Report(ValidReport validReport)
    {
        _logger.LogTrace("Add Report {@validReport}", validReport);
        return await _monitorRepository.Report(
            validReport.Code,
            validReport.Status,
            validReport.Info,
            DateTime.Now,
            validReport.NextReportDeadline,
            validReport.Percentage
        );
    }

    /// <summary>
    /// The Id selects the monitor whose code, title and description are replaced.
    /// </summary>
    public async Task<bool> ChangeMonitor(ValidMonitorUpdate monitor)
    {
        return await _monitorRepository.UpdateMonitor(monitor.Id, monitor.Code, monitor.Title, monitor.Description);
    }

    /// <summary>
    /// Returns the repository's answer on whether the monitor was deleted.
    /// </summary>
    public async Task<bool> DeleteMonitor(int id)
    {
        return await _monitorRepository.DeleteMonitor(id);
    }
}
