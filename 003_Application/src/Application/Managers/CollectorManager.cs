/*
 * Runs one collection pass over the collectors that are due at the current time, waiting on each
 * asynchronous call in turn. For each collector, the type service that matches its fetching type
 * produces a result, and a null result counts as a failure. A result that repeats the last one
 * only moves the next fetch. Any other result becomes a report, which goes through the performance
 * check and then to the monitor.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Common;
using Domain.Models;
using Microsoft.Extensions.Logging;

namespace Application.Managers;

public class CollectorManager
{
    private readonly ILogger<CollectorManager> _logger;
    private readonly ICollectorService _collectorService;
    private readonly IEnumerable<ICollectorTypeService> _collectorTypeServices;
    private readonly IMonitorService _monitorService;
    private readonly IPerformanceService _performanceService;
    private readonly IDateTimeRuleCalculator _dateTimeRuleCalculator;

    public CollectorManager(ILogger<CollectorManager> logger, ICollectorService collectorService, IEnumerable<ICollectorTypeService> collectorTypeServices, IMonitorService monitorService, IPerformanceService performanceService, IDateTimeRuleCalculator dateTimeRuleCalculator)
    {
        _logger = logger;
        _collectorService = collectorService;
        _collectorTypeServices = collectorTypeServices;
        _monitorService = monitorService;
        _performanceService = performanceService;
        _dateTimeRuleCalculator = dateTimeRuleCalculator;
    }

    public void CollectAll()
    {
        _logger.LogInformation("Starting {Name}", GetType().Name);

        foreach (var collector in _collectorService.GetCollectorsForCollect(DateTime.Now).Result)
        {
            _logger.LogTrace("Running {@collector}", collector);

            _logger.LogTrace("Running Test");

            // The first registered type service whose Type equals the collector's fetching type
            // handles the fetch and receives the raw argument string.
            var result = _collectorTypeServices.FirstOrDefault(x => x.Type.Equals(collector.FetchingType))!.Fetch(collector.Id, collector.FetchingArgs);

            if (result is null)
            {
                ReportFailed(collector);
                continue;
            }

            _logger.LogInformation("Collected data for {@collector}", collector);

            // The interval holds comma-separated rules. The next fetch is computed from the
            // current time and is used both to store the collector and to derive the report
            // deadline.
            var nextFetchDate = _dateTimeRuleCalculator.GetNextDateTime(DateTime.Now, collector.intervall.Split(","));

            if (_collectorService.IsReportOld(result, collector))
            {
                _logger.LogTrace("Report is old for {@collector}", collector);
                _collectorService.UpdateNextFetch(collector, nextFetchDate, result.LastKeyValue!).Wait();
                continue;
            }

            var report = _collectorService.PopReport(result, collector, nextFetchDate);

            // When the monitor returns false, the run is handled like a failed fetch, so the
            // interval does not move the next fetch forward.
            if (!Report(report))
            {
                ReportFailed(collector);
                continue;
            }

            _logger.LogTrace("Reported to monitor for {@collector}", collector);
            _collectorService.UpdateNextFetch(collector, nextFetchDate, result.LastKeyValue!).Wait();
        }
    }

    /// <summary>
    /// The performance check runs first because it can turn an Ok report into Error with new info,
    /// and the monitor then stores the changed report.
    /// </summary>
    public bool Report(ValidReport validReport)
    {
        _performanceService.Report(validReport);

        return _monitorService.Report(validReport).Result;
    }

    public void ReportFailed(CollectorForCollect collector)
    {
        _collectorService.UpdateFailed(collector).Wait();
        var error = _collectorService.PopReportFailed(collector);

        // UpdateFailed has already raised the count, so this fires only on the tenth failure in a
        // row. Later failures do not repeat it until a success resets the count to zero.
        if (collector.FailedCount == 10)
        {
            _monitorService.Report(error).Wait();
        }
    }
}
