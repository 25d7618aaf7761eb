/*
 * Declares storage for a monitor's collectors: adding, listing, deleting and updating them, and
 * looking up CollectorForCollect items by a given fetch date.
 */
using Domain.Models;

namespace Application.Interfaces;

public interface ICollectorRepository
{
    public Task<int> AddCollector(int MonitorId, string FetchingType, string FetchingArgs, string intervall,
        DateTime NextFetch, string NextReportDeadlineDelay);

    public Task<bool> DeleteCollector(int id);
    public Task<IEnumerable<Collector>> GetCollectors(int monitorId);
    public Task<IEnumerable<CollectorForCollect>> GetCollectorsForCollect(DateTime nextFetch);

    /// <summary>
    /// Unlike AddCollector, the update also takes the failure count and the last key value.
    /// </summary>
    public Task<bool> UpdateCollector(int id, string FetchingType, string FetchingArgs, string intervall,
        DateTime NextFetch, string NextReportDeadlineDelay, int failedCount, string lastKeyValue);
}
