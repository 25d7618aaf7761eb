using Domain.Models;
using Infrastructure.Repositories;
using Xunit;

namespace Tests;

public class RepositoryTests : IClassFixture<DatabaseFixture>
{
    private readonly DbContextFactory[] _contexts;

    public RepositoryTests(DatabaseFixture database)
    {
        // The repositories take an array of context factories; this one is named "Internal".
        _contexts = new[] { new DbContextFactory(database.ConnectionString, "Internal") };
    }

    [Fact]
    public void Monitor_IsAddedReportedAndReadBackWithItsHistory()
    {
        var repository = new MonitorRepository(_contexts);
        var code = "Repo" + Guid.NewGuid().ToString("N");
        var id = repository.AddMonitor(code, "Title", "Description").Result;
        var first = new DateTime(2026, 12, 14, 10, 0, 0);
        // Report returns true when the code matches a monitor and false otherwise, as checked at
        // the end.
        Assert.True(repository.Report(code, MonitorStatus.Error, "down", first, first.AddHours(1), 12.5m).Result);
        Assert.True(repository.Report(code, MonitorStatus.Ok, "up again", first.AddMinutes(5), first.AddHours(2), null).Result);

        var monitor = repository.GetMonitor().Result.Single(m => m.Id == id);
        // The monitor holds only the latest report, so the null percentage replaces the earlier
        // 12.5.
        Assert.Equal((MonitorStatus.Ok, "up again", first.AddMinutes(5), (decimal?)null), (monitor.Status, monitor.Info, monitor.LastReported, monitor.Percentage));
        var history = repository.GetHistory(id).Result.ToList();
        // History lists the reports oldest first.
        Assert.Equal(new[] { MonitorStatus.Error, MonitorStatus.Ok }, history.Select(h => h.Status));
        Assert.Equal(("down", 12.5m, first), (history[0].Info, history[0].Percentage, history[0].ReportDateTime));
        Assert.False(repository.Report("no such code", MonitorStatus.Ok, "", first, first, null).Result);
    }

    [Fact]
    public void Collector_IsAddedFoundDueUpdatedAndDeleted()
    {
        var monitors = new MonitorRepository(_contexts);
        var repository = new CollectorRepository(_contexts);
        var code = "Repo" + Guid.NewGuid().ToString("N");
        var monitorId = monitors.AddMonitor(code, "Title", "Description").Result;
        var due = new DateTime(2026, 12, 14, 10, 0, 0);
        var id = repository.AddCollector(monitorId, "SQL", "{}", "+T0:01", due, "").Result;

        // A collector counts as due when its NextFetch equals the given time, and the result
        // carries the monitor's code.
        var found = repository.GetCollectorsForCollect(due).Result.Single(c => c.Id == id);
        Assert.Equal((CollectorType.SQL, code, due), (found.FetchingType, found.MonitorCode, found.NextFetch));
        // One minute earlier the same collector is not yet due.
        Assert.DoesNotContain(repository.GetCollectorsForCollect(due.AddMinutes(-1)).Result, c => c.Id == id);

        // The fetching type string is stored and read back as CollectorType.PowerShell.
        Assert.True(repository.UpdateCollector(id, "PowerShell", "{}", "T08:00", due.AddDays(1), "", 3, "key").Result);
        var updated = repository.GetCollectors(monitorId).Result.Single();
        Assert.Equal((CollectorType.PowerShell, due.AddDays(1), 3, "key"), (updated.FetchingType, updated.NextFetch, updated.FailedCount, updated.LastKeyValue));

        Assert.True(repository.DeleteCollector(id).Result);
        Assert.Empty(repository.GetCollectors(monitorId).Result);
        // Deleting a collector that is already gone returns false.
        Assert.False(repository.DeleteCollector(id).Result);
    }
}
