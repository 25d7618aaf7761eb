/*
 * Runs collectors end to end through the HTTP API and checks what they report. Each test creates a
 * monitor and a collector whose script file sits in the temp directory, runs
 * CollectorManager.CollectAll, then reads the monitor, the collector and the history back over
 * HTTP. The tests share ApiFixture through the "Api" collection, so each uses a fresh random code
 * to keep its monitor apart from the others. They cover four cases: a SQL result being reported, a
 * repeated LastKeyValue only moving the schedule, PowerShell output being read, and failures
 * counting up to an Error.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Application.Managers;
using Domain.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

[Collection("Api")]
public class CollectionTests
{
    private readonly ApiFixture _api;
    private readonly HttpClient _client;

    public CollectionTests(ApiFixture api)
    {
        _api = api;
        _client = api.CreateClient();
    }

    /// <summary>
    /// Resolves the manager from a new scope that is disposed when the run ends.
    /// </summary>
    private void CollectAll()
    {
        using var scope = _api.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<CollectorManager>().CollectAll();
    }

    /// <summary>
    /// A null content writes no file, which is how the failing test makes every fetch fail. The
    /// returned collector id is read from the POST response body.
    /// </summary>
    private (int MonitorId, int CollectorId) AddCollector(string type, string? content, string extension, DateTime nextFetch)
    {
        var code = "C" + Guid.NewGuid().ToString("N")[..12];
        var monitorId = _api.CreateMonitor(_client, code);
        var file = Path.Combine(Path.GetTempPath(), code + extension);
        if (content is not null)
            File.WriteAllText(file, content);
        // The owner value contains an apostrophe. The SQL test puts {{Owner}} unquoted in its
        // query and expects Info "O'Brien", so the substitution must produce a valid quoted
        // literal.
        var fetchingArgs = JsonSerializer.Serialize(new Dictionary<string, string> { ["Connstring"] = "Internal", ["File"] = file, ["Owner"] = "O'Brien" });
        var collector = new { monitorId, fetchingType = type, fetchingArgs, intervall = "+T0:01", nextFetch, nextReportDeadlineDelay = "+T0:10" };
        return (monitorId, _client.PostAsJsonAsync("/Collector", collector).Result.Content.ReadFromJsonAsync<int>().Result);
    }

    private Monitor MonitorOf(int id) => _client.GetFromJsonAsync<Monitor[]>("/Monitor", ApiFixture.Json).Result!.Single(m => m.Id == id);

    /// <summary>
    /// Single assumes that exactly one collector belongs to the monitor.
    /// </summary>
    private Collector CollectorOf(int monitorId) => _client.GetFromJsonAsync<Collector[]>($"/Collector?monitorId={monitorId}", ApiFixture.Json).Result!.Single();

    private int HistoryCount(int monitorId) => _client.GetFromJsonAsync<MonitorHistory[]>($"/Monitor/GetHistory/{monitorId}", ApiFixture.Json).Result!.Length;

    [Fact]
    public void SqlCollector_ReportsItsResult_AndAnOldKeyOnlyMovesTheSchedule()
    {
        var query = "SELECT 'Warning' AS Status, {{Owner}} AS Info, 80 AS Result, 'k1' AS LastKeyValue";
        // A NextFetch one minute in the past makes the collector due for the next CollectAll.
        var (monitorId, id) = AddCollector("SQL", query, ".sql", DateTime.Now.AddMinutes(-1));
        CollectAll();

        var monitor = MonitorOf(monitorId);
        Assert.Equal((MonitorStatus.Warning, "O'Brien"), (monitor.Status, monitor.Info));
        Assert.Equal(1, HistoryCount(monitorId));
        var collector = CollectorOf(monitorId);
        // The +T0:01 interval should place the next fetch up to one minute ahead.
        Assert.InRange(collector.NextFetch, DateTime.Now.AddSeconds(30), DateTime.Now.AddMinutes(1));
        Assert.Equal((0, "k1"), (collector.FailedCount, collector.LastKeyValue));

        // Puts NextFetch back into the past but keeps LastKeyValue "k1", so the second run sees
        // the same key again. The assertions then expect no new history row, only a later
        // NextFetch.
        var due = new { id, monitorId, fetchingType = "SQL", collector.FetchingArgs, collector.intervall, nextFetch = DateTime.Now.AddMinutes(-1), collector.NextReportDeadlineDelay, failedCount = 0, lastKeyValue = "k1" };
        _client.PutAsJsonAsync("/Collector", due).Result.EnsureSuccessStatusCode();
        CollectAll();
        Assert.Equal(1, HistoryCount(monitorId));
        Assert.True(CollectorOf(monitorId).NextFetch > DateTime.Now);
    }

    [Fact]
    public void PowershellCollector_ReportsWhatTheScriptPrints()
    {
        // The script emits Status 1, which the test expects to read back as Warning.
        var (monitorId, _) = AddCollector("PowerShell", "$status = 1\n@{ Status = $status; Info = \"from {{File}} by \" + {{Owner}} } | ConvertTo-Json", ".ps1", DateTime.Now.AddMinutes(-1));
        CollectAll();

        var monitor = MonitorOf(monitorId);
        Assert.Equal(MonitorStatus.Warning, monitor.Status);
        Assert.StartsWith("from /", monitor.Info);
        Assert.EndsWith(" by O'Brien", monitor.Info);
    }

    [Fact]
    public void FailingCollector_CountsUp_AndTheTenthFailureReportsError()
    {
        // Starting 9.5 minutes back keeps the collector due for all ten back-to-back runs that the
        // loop makes.
        var (monitorId, _) = AddCollector("SQL", null, ".sql", DateTime.Now.AddMinutes(-9.5));
        for (var run = 1; run <= 10; run++)
        {
            // Before each run the status is still unset, because failures below the tenth report
            // nothing.
            Assert.Null(MonitorOf(monitorId).Status);
            CollectAll();
            Assert.Equal(run, CollectorOf(monitorId).FailedCount);
        }
        Assert.Equal(MonitorStatus.Error, MonitorOf(monitorId).Status);
    }
}
