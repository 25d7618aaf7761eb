/*
 * Wraps the collector repository and holds the rules that turn a fetched result into stored
 * collector state or a report. UpdateNextFetch and UpdateFailed change the passed collector in
 * place before writing it back through UpdateCollector, so the caller sees the new NextFetch and
 * FailedCount afterwards. PopReport and PopReportFailed only build reports and store nothing.
 * IsReportOld decides whether a result repeats what was seen last.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Common;
using Domain.Models;
using Microsoft.Extensions.Logging;

namespace Application.Services;

public class CollectorService : ICollectorService
{
    private readonly ILogger<CollectorService> _logger;
    private readonly ICollectorRepository _collectorRepository;
    private readonly IDateTimeRuleCalculator _dateTimeRuleCalculator;

    public CollectorService(ILogger<CollectorService> logger, ICollectorRepository collectorRepository, IDateTimeRuleCalculator dateTimeRuleCalculator)
    {
        _logger = logger;
        _collectorRepository = collectorRepository;
        _dateTimeRuleCalculator = dateTimeRuleCalculator;
    }

    public async Task<int> AddCollector(ValidCollector collector)
    {
        return await _collectorRepository.AddCollector(collector.MonitorId, collector.FetchingType.ToString(), collector.FetchingArgs, collector.intervall, collector.NextFetch, collector.NextReportDeadlineDelay);
    }
    public async Task<bool> ChangeCollector(ValidCollectorUpdate collector)
    {
        return await _collectorRepository.UpdateCollector(
            collector.Id,
            collector.FetchingType.ToString(),
            collector.FetchingArgs,
            collector.intervall,
            collector.NextFetch,
            collector.NextReportDeadlineDelay,
            collector.FailedCount,
            collector.LastKeyValue);
    }

    public async Task<bool> DeleteCollector(int id)
    {
        return await _collectorRepository.DeleteCollector(id);
    }

    public async Task<IEnumerable<Collector>> GetCollectors(int monitorId)
    {
        return await _collectorRepository.GetCollectors(monitorId);
    }
    public async Task<IEnumerable<CollectorForCollect>> GetCollectorsForCollect(DateTime nextFetch)
    {
        return await _collectorRepository.GetCollectorsForCollect(nextFetch);
    }
    /// <summary>
    /// Writes every stored field of the collector, with the fetching type saved in its string form.
    /// </summary>
    public async Task<bool> UpdateCollector(CollectorForCollect collector)
    {
        return await _collectorRepository.UpdateCollector(
            collector.Id,
            collector.FetchingType.ToString(),
            collector.FetchingArgs,
            collector.intervall,
            collector.NextFetch,
            collector.NextReportDeadlineDelay,
            collector.FailedCount,
            collector.LastKeyValue);
    }

    public async Task<bool> UpdateNextFetch(CollectorForCollect collector, DateTime nextFetchDate, string lastKeyValue)
    {
        collector.NextFetch = nextFetchDate;
        // A null key value is stored as an empty string. Clearing FailedCount means failures are
        // counted only since the last success.
        collector.LastKeyValue = lastKeyValue ?? "";
        collector.FailedCount = 0;

        _logger.LogTrace("collector.NextFetch: {NextFetch}", collector.NextFetch);

        return await UpdateCollector(collector);
    }

    public async Task<bool> UpdateFailed(CollectorForCollect collector)
    {
        // After a failure, the retry is planned one minute after the previous planned fetch, not
        // one minute after the current time.
        collector.NextFetch = collector.NextFetch.AddMinutes(1);
        collector.FailedCount++;

        _logger.LogTrace("collector.FailedCount: {FailedCount}", collector.FailedCount);

        return await UpdateCollector(collector);
    }

    /// <summary>
    /// The deadline is chosen in three cases. With no deadline in the result, the delay rule is
    /// applied to the next fetch. With a result deadline and a non-empty delay, the delay is
    /// applied to that deadline. Otherwise the result deadline is used as it is. For example, a
    /// result with no deadline and a next fetch of 08:00 gives whatever time the delay rule yields
    /// from 08:00.
    /// </summary>
    public ValidReport PopReport(CollectorResult result, CollectorForCollect collector, DateTime nextFetchDate)
    {
        return new()
        {
            Code = collector.MonitorCode,
            Status = result.Status,
            Info = result.Info ?? "",
            NextReportDeadline = result.NextReportDeadline == null
                ? _dateTimeRuleCalculator.GetNextDateTime(nextFetchDate, new[] { collector.NextReportDeadlineDelay })
                : !string.IsNullOrEmpty(collector.NextReportDeadlineDelay)
                    ? _dateTimeRuleCalculator.GetNextDateTime(result.NextReportDeadline.Value, new[] { collector.NextReportDeadlineDelay })
                    : result.NextReportDeadline.Value,
            Result = result.Result,
            Percentage = result.Percentage
        };
    }

    /// <summary>
    /// Builds an Error report whose deadline is the moment the report is built, with no result or
    /// percentage.
    /// </summary>
    public ValidReport PopReportFailed(CollectorForCollect collector)
    {
        return new()
        {
            Code = collector.MonitorCode,
            Status = MonitorStatus.Error,
            Info = "Collector could not fetch status from source or report result to board. Please check the logs",
            NextReportDeadline = DateTime.Now,
            Result = null,
            Percentage = null
        };
    }

    /// <summary>
    /// A result counts as old only when it carries a non-empty key value equal to the stored one
    /// and its status equals the last status. A result with an empty key value is never old, so it
    /// is always reported.
    /// </summary>
    public bool IsReportOld(CollectorResult result, CollectorForCollect collector)
    {
        if (!string.IsNullOrEmpty(result.LastKeyValue)
            && result.LastKeyValue == collector.LastKeyValue
            && result.Status == collector.LastStatus)
        {
            return true;
        }
        return false;
    }
}
