/*
 * Declares monitor storage: adding, listing, updating and deleting monitors, reading their
 * history, and recording status reports with a next deadline and an optional percentage. It also
 * tracks new errors, which NotificationManager reads, marks as reported by id, and clears.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface IMonitorRepository
{
    Task<int> AddMonitor(string code, string title, string description);
    Task<IEnumerable<Monitor>> GetMonitor();
    Task<IEnumerable<MonitorHistory>> GetHistory(int monitorId);
    Task<bool> Report(string code, MonitorStatus status, string info, DateTime reportDate, DateTime nextReportDeadline, decimal? percentage);
    Task<IEnumerable<Monitor>> GetNewErrors();
    Task<bool> SaveNewErrors(int[] ids);
    Task<bool> ClearOldErrors();
    Task<bool> UpdateMonitor(int id, string code, string title, string description);
    Task<bool> DeleteMonitor(int id);
}
