/*
 * Declares monitor operations over validated input: adding, listing, reading history, reporting a
 * status, and changing or deleting a monitor.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface IMonitorService
{
    Task<int> AddMonitor(ValidMonitor validMonitor);
    Task<IEnumerable<Monitor>> GetMonitor();
    Task<IEnumerable<MonitorHistory>> GetHistory(int monitorId);
    Task<bool> Report(ValidReport validReport);
    Task<bool> ChangeMonitor(ValidMonitorUpdate monitor);
    Task<bool> DeleteMonitor(int id);
}
