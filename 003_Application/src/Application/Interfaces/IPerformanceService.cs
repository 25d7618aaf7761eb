/*
 * Declares performance operations over validated input; unlike the other methods, Report is
 * synchronous and returns nothing, so callers get no outcome back.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface IPerformanceService
{
    Task<int> AddPerformance(ValidPerformance validPerformance);
    Task<bool> ChangePerformance(ValidPerformanceUpdate performance);
    Task<bool> DeletePerformance(int id);
    Task<IEnumerable<PerformanceHistory>>GetResults(int monitorId);
    Task<Performance?> GetPerformance(int monitorId);
    void Report(ValidReport validReport);
}
