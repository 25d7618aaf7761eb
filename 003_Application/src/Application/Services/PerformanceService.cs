/*
 * Forwards the upkeep and queries for performance rules to the performance repository. It also
 * checks each report that carries a Result against the rule stored for its code.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Models;
using Microsoft.Extensions.Logging;

namespace Application.Services;

public class PerformanceService : IPerformanceService
{
    private readonly ILogger<PerformanceService> _logger;
    private readonly IPerformanceRepository _performanceRepository;

    public PerformanceService(ILogger<PerformanceService> logger, IPerformanceRepository performanceRepository)
    {
        _logger = logger;
        _performanceRepository = performanceRepository;
    }

    public async Task<int> AddPerformance(ValidPerformance validPerformance)
    {
        return await _performanceRepository.AddPerformance(validPerformance.MonitorId, validPerformance.ResultLimit, validPerformance.HourLimit, validPerformance.Info);
    }

    public async Task<bool> ChangePerformance(ValidPerformanceUpdate performance)
    {
        return await _performanceRepository.UpdatePerformance(performance.Id, performance.MonitorId, performance.ResultLimit, performance.HourLimit, performance.Info);
    }

    public async Task<bool> DeletePerformance(int id)
    {
        return await _performanceRepository.DeletePerformance(id);
    }

    public async Task<IEnumerable<PerformanceHistory>> GetResults(int monitorId)
    {
        return await _performanceRepository.GetResults(monitorId);
    }

    public async Task<Performance?> GetPerformance(int monitorId)
    {
        return await _performanceRepository.GetPerformance(monitorId);
    }

    /// <summary>
    /// A report without a Result is left unchanged, and so is one for which the repository returns
    /// nothing. Otherwise the result is recorded with the current time, waiting for the repository,
    /// and the returned figures decide the status.
    /// </summary>
    public void Report(ValidReport validReport)
    {
        if (!validReport.Result.HasValue)
            return;

        _logger.LogTrace("Fetching data for {@validReport}", validReport);
        var result = _performanceRepository.ReportPerformance(validReport.Code, validReport.Result.Value, DateTime.Now).Result;
        if (result is null)
            return;

        _logger.LogTrace("Fetched data: {@result}", result);
        // Only an Ok report is downgraded, and only when the returned value is below the limit.
        // For example, with Info "{ResultValue} of {ResultLimit} in {HourLimit} hours", a value of
        // 3, a limit of 5 and an hour limit of 24, the report becomes Error with Info "3 of 5 in
        // 24 hours". A value of 5 leaves it Ok.
        if (validReport.Status == MonitorStatus.Ok && result.ResultValue < result.ResultLimit)
        {
            validReport.Status = MonitorStatus.Error;
            validReport.Info = result.Info.Replace("{ResultValue}", result.ResultValue.ToString())
                .Replace("{ResultLimit}", result.ResultLimit.ToString())
                .Replace("{HourLimit}", result.HourLimit.ToString());
        }
    }
}
