/*
 * Declares collector operations over validated input, plus the steps of a collection run: checking
 * whether a result's report is old, building a report from a result or a failure, and saving the
 * next fetch date, last key value or failure.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface ICollectorService
{
    Task<int> AddCollector(ValidCollector collector);
    Task<IEnumerable<Collector>> GetCollectors(int monitorId);
    Task<bool> ChangeCollector(ValidCollectorUpdate collector);
    Task<IEnumerable<CollectorForCollect>> GetCollectorsForCollect(DateTime nextFetch);
    bool IsReportOld(CollectorResult result, CollectorForCollect collector);
    ValidReport PopReport(CollectorResult result, CollectorForCollect collector, DateTime nextFetchDate);
    ValidReport PopReportFailed(CollectorForCollect collector);
    Task<bool> UpdateNextFetch(CollectorForCollect collector, DateTime nextFetchDate, string lastKeyValue);
    Task<bool> UpdateCollector(CollectorForCollect collector);
    Task<bool> UpdateFailed(CollectorForCollect collector);
    Task<bool> DeleteCollector(int id);
}
