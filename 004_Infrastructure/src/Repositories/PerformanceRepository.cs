/*
 * Manages performance limits and their reported results for monitors through stored procedures. It
 * returns new ids, success flags, result rows or a single first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.Interfaces;
using Application.Models;
using Domain.Models;

namespace Infrastructure.Repositories;
public class PerformanceRepository : Repository, IPerformanceRepository
{
    public PerformanceRepository(IEnumerable<DbContextFactory> dbContextFactory) : base(dbContextFactory)
    {

    }

    public async Task<int> AddPerformance(int monitorId, int resultLimit, int hourLimit, string info)
    {
        return await LoadValue<int, object>("Performance_Insert", new { monitorId, resultLimit, hourLimit, info });
    }

    public async Task<bool> DeletePerformance(int id)
    {
        return await LoadValue<bool, object>("Performance_Delete", new { id });
    }

    public async Task<IEnumerable<PerformanceHistory>> GetResults(int monitorId)
    {
        // The monitor id goes out as parameter Id here, but as MonitorId in GetPerformance.
        return await LoadData<PerformanceHistory, object>("PerformanceResults_Select", new { Id = monitorId });
    }

    public async Task<Performance> GetPerformance(int monitorId)
    {
        // Only the first matching row is returned and any further rows are ignored; with none, the
        // result is the default of Performance.
        return (await LoadData<Performance, object>("Performance_Select", new { MonitorId = monitorId })).FirstOrDefault();
    }

    public async Task<PerformanceResultResponse> ReportPerformance(string code, int resultValue, DateTime reportDate)
    {
        // The report is identified by the monitor code rather than an id, and the first row the
        // procedure returns becomes the response.
        return (await LoadData<PerformanceResultResponse, object>("Performance_Report", new { code, resultValue, reportDate })).FirstOrDefault();
    }

    public async Task<bool> UpdatePerformance(int id, int monitorId, int resultLimit, int hourLimit, string info)
    {
        return await LoadValue<bool, object>("Performance_Update", new { id, monitorId, resultLimit, hourLimit, info });
    }
}
