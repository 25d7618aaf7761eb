/*
 * Declares storage for a monitor's performance settings (a result limit, an hour limit and info),
 * reading past results, and reporting a result value by monitor code.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface IPerformanceRepository
{
    public Task<int> AddPerformance(int monitorId, int resultLimit, int hourLimit, string info);
    public Task<bool> DeletePerformance(int id);
    public Task<IEnumerable<PerformanceHistory>> GetResults(int monitorId);
    public Task<Performance?> GetPerformance(int monitorId);
    public Task<PerformanceResultResponse> ReportPerformance(string code, int resultValue, DateTime reportDate);
    public Task<bool> UpdatePerformance(int id, int monitorId, int resultLimit, int hourLimit, string info);
}
