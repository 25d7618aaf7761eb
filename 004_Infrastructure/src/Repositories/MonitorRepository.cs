/*
 * Maps monitor and monitor-history operations onto stored procedures through the Repository base.
 * Arguments go out as anonymous objects whose property names are the parameter names, and each
 * method returns rows or a single scalar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Application.Interfaces;
using Domain.Models;

namespace Infrastructure.Repositories;
public class MonitorRepository : Repository, IMonitorRepository
{
    public MonitorRepository(IEnumerable<DbContextFactory> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<IEnumerable<Monitor>> GetMonitor()
    {
        return await LoadData<Monitor, object>("Monitor_Select", new { });
    }

    public async Task<IEnumerable<MonitorHistory>> GetHistory(int monitorId)
    {
        // The monitor id is sent under the parameter name Id, not MonitorId.
        return await LoadData<MonitorHistory, object>("MonitorHistory_Select", new { Id = monitorId });
    }

    public async Task<int> AddMonitor(string code, string title, string description)
    {
        return await LoadValue<int, object>("Monitor_Insert", new { code, title, description });
    }

    public async Task<bool> Report(string code, MonitorStatus status, string info, DateTime reportDate, DateTime nextReportDeadline, decimal? percentage)
    {
        // The status enum is sent as its member name, so the procedure receives text rather than
        // the underlying number.
        return await LoadValue<bool, object>("Monitor_Report", new { code, status = status.ToString(), info, reportDate, nextReportDeadline, percentage });
    }

    public async Task<IEnumerable<Monitor>> GetNewErrors()
    {
        return await LoadData<Monitor, object>("Monitor_SelectNewErrors", new { });
    }

    public async Task<bool> SaveNewErrors(int[] idsInput)
    {
        // Builds a one-column table of ids that Dapper sends as a table-valued parameter named
        // tvp. An empty array sends an empty table, and duplicate ids are kept as separate rows.
        var tvp = new DataTable();
        tvp.Columns.Add("id", typeof(int));
        foreach (var id in idsInput)
            tvp.Rows.Add(id);

        return await LoadValue<bool, object>("Monitor_SaveNewErrors", new { tvp });
    }

    public async Task<bool> ClearOldErrors()
    {
        return await LoadValue<bool, object>("Monitor_ClearOldErrors", new { });
    }

    public async Task<bool> UpdateMonitor(int id, string code, string title, string description)
    {
        return await LoadValue<bool, object>("Monitor_Update", new { id, code, title, description });
    }

    public async Task<bool> DeleteMonitor(int id)
    {
        return await LoadValue<bool, object>("Monitor_Delete", new { id });
    }
}
