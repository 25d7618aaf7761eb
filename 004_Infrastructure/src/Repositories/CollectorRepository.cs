/*
 * Wraps the collector stored procedures. Each method passes its arguments as an anonymous object
 * whose property names become the procedure's parameter names. It reads back either rows mapped to
 * Collector types or one scalar. Every call runs on the connection chosen in the Repository base,
 * which is the Internal one unless SetContext switches it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Interfaces;
using Domain.Models;

namespace Infrastructure.Repositories;

public class CollectorRepository : Repository, ICollectorRepository
{
    public CollectorRepository(IEnumerable<DbContextFactory> dbContextFactory) : base(dbContextFactory)
    {

    }

    /// <summary>
    /// Returns the first column of the first row the insert procedure yields, converted to int;
    /// with no rows the result is 0.
    /// </summary>
    public async Task<int> AddCollector(int MonitorId, string FetchingType, string FetchingArgs, string intervall, DateTime NextFetch, string NextReportDeadlineDelay)
    {
        return await LoadValue<int, object>("Collector_Insert", new { MonitorId, FetchingType, FetchingArgs, intervall, NextFetch, NextReportDeadlineDelay });
    }

    public async Task<IEnumerable<Collector>> GetCollectors(int monitorId)
    {
        return await LoadData<Collector, object>("Collector_Select", new { MonitorId = monitorId });
    }

    public async Task<IEnumerable<CollectorForCollect>> GetCollectorsForCollect(DateTime nextFetch)
    {
        return await LoadData<CollectorForCollect, object>("Collector_SelectForCollect", new { NextFetch = nextFetch });
    }

    public async Task<bool> UpdateCollector(int id, string FetchingType, string FetchingArgs, string intervall, DateTime NextFetch, string NextReportDeadlineDelay, int failedCount, string lastKeyValue)
    {
        return await LoadValue<bool, object>("Collector_Update", new { id, FetchingType, FetchingArgs, intervall, NextFetch, NextReportDeadlineDelay, FailedCount = failedCount, LastKeyValue = lastKeyValue });
    }

    public async Task<bool> DeleteCollector(int id)
    {
        return await LoadValue<bool, object>("Collector_Delete", new { id });
    }
}
