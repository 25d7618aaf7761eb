using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Domain.Models;
using Xunit;

namespace Tests;

[Collection("Api")]
public class ApiTests
{
    private readonly ApiFixture _api;
    private readonly HttpClient _client;

    public ApiTests(ApiFixture api)
    {
        _api = api;
        _client = api.CreateClient();
    }

    private T Get<T>(string url) => _client.GetFromJsonAsync<T>(url, ApiFixture.Json).Result!;

    private static string NewCode() => "M" + Guid.NewGuid().ToString("N")[..12];

    [Fact]
    public void Swagger_ListsTheEndpoints()
    {
        Assert.Equal(HttpStatusCode.OK, _client.GetAsync("/swagger/index.html").Result.StatusCode);
        var paths = JsonDocument.Parse(_client.GetStringAsync("/swagger/v1/swagger.json").Result).RootElement.GetProperty("paths");
        Assert.All(new[] { "/Monitor", "/Report", "/Performance", "/Collector", "/Notification", "/Test/Ping" }, p => Assert.True(paths.TryGetProperty(p, out _)));
    }

    [Fact]
    public void Ping_AnswersOk() => Assert.Equal(HttpStatusCode.OK, _client.GetAsync("/Test/Ping").Result.StatusCode);

    [Fact]
    public void DateCalc_GivesTheNextMoment()
        => Assert.Equal(new DateTime(2027, 1, 31, 18, 0, 0), Get<DateTime>("/Test/DateCalc/2026-12-31T20:00/D32T18:00"));

    [Fact]
    public void Monitor_IsCreatedListedChangedAndDeleted()
    {
        var code = NewCode();
        var id = _api.CreateMonitor(_client, code);
        Assert.Equal("Title " + code, Get<Monitor[]>("/Monitor").Single(m => m.Id == id).Title);

        Assert.True(_client.PutAsJsonAsync("/Monitor", new { id, code, title = "Changed", description = "d" }).Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.Equal("Changed", Get<Monitor[]>("/Monitor").Single(m => m.Id == id).Title);

        Assert.True(_client.DeleteAsync($"/Monitor?id={id}").Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.DoesNotContain(Get<Monitor[]>("/Monitor"), m => m.Id == id);
    }

    [Fact]
    public void Report_SetsTheStateAndAddsHistory_AndAnswersFalseForAnUnknownCode()
    {
        var code = NewCode();
        var id = _api.CreateMonitor(_client, code);
        Assert.True(_api.Report(_client, code, "Warning", percentage: 55.5m).Content.ReadFromJsonAsync<bool>().Result);
        Assert.True(_api.Report(_client, code, "Ok").Content.ReadFromJsonAsync<bool>().Result);

        var monitor = Get<Monitor[]>("/Monitor").Single(m => m.Id == id);
        Assert.Equal((MonitorStatus.Ok, "reported Ok"), (monitor.Status, monitor.Info));
        var history = Get<MonitorHistory[]>($"/Monitor/GetHistory/{id}");
        Assert.Equal(new[] { (MonitorStatus.Warning, (decimal?)55.5m), (MonitorStatus.Ok, null) }, history.Select(h => (h.Status, h.Percentage)));

        Assert.False(_api.Report(_client, NewCode(), "Ok").Content.ReadFromJsonAsync<bool>().Result);
    }

    [Fact]
    public void Validation_RejectsAShortCodeANearDeadlineAndAPercentageOver100()
    {
        Assert.Equal(HttpStatusCode.BadRequest, _client.PostAsJsonAsync("/Monitor", new { code = "ab", title = "Title", description = "d" }).Result.StatusCode);
        var code = NewCode();
        _api.CreateMonitor(_client, code);
        Assert.Equal(HttpStatusCode.BadRequest, _api.Report(_client, code, "Ok", minutes: 9).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, _api.Report(_client, code, "Ok", percentage: 100.5m).StatusCode);
        Assert.Equal(HttpStatusCode.OK, _api.Report(_client, code, "Ok", percentage: 100m).StatusCode);
    }

    [Fact]
    public void Performance_IsCreatedReadChangedAndDeleted_WithItsResults()
    {
        var code = NewCode();
        var monitorId = _api.CreateMonitor(_client, code);
        var id = _client.PostAsJsonAsync("/Performance", new { monitorId, resultLimit = 10, hourLimit = 1, info = "i" }).Result.Content.ReadFromJsonAsync<int>().Result;
        Assert.Equal((id, 10), Get<Performance>($"/Performance?monitorId={monitorId}") is var p ? (p.Id, p.ResultLimit) : default);

        Assert.True(_client.PutAsJsonAsync("/Performance", new { id, monitorId, resultLimit = 20, hourLimit = 2, info = "j" }).Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.Equal(20, Get<Performance>($"/Performance?monitorId={monitorId}").ResultLimit);
        _api.Report(_client, code, "Ok", result: 30);
        Assert.Equal(new[] { 30 }, Get<PerformanceHistory[]>($"/Performance/GetResults/{monitorId}").Select(h => h.ResultValue));

        Assert.True(_client.DeleteAsync($"/Performance?id={id}").Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.Equal(HttpStatusCode.NoContent, _client.GetAsync($"/Performance?monitorId={monitorId}").Result.StatusCode);
    }

    [Fact]
    public void PerformanceCheck_TurnsOkUnderTheLimitIntoError_AndLeavesItAtTheLimit()
    {
        var code = NewCode();
        var monitorId = _api.CreateMonitor(_client, code);
        _client.PostAsJsonAsync("/Performance", new { monitorId, resultLimit = 50, hourLimit = 2, info = "{ResultValue} in {HourLimit} h, under {ResultLimit}" }).Result.EnsureSuccessStatusCode();

        _api.Report(_client, code, "Ok", result: 40).EnsureSuccessStatusCode();
        var monitor = Get<Monitor[]>("/Monitor").Single(m => m.Id == monitorId);
        Assert.Equal((MonitorStatus.Error, "40 in 2 h, under 50"), (monitor.Status, monitor.Info));

        _api.Report(_client, code, "Ok", result: 50).EnsureSuccessStatusCode();
        monitor = Get<Monitor[]>("/Monitor").Single(m => m.Id == monitorId);
        Assert.Equal((MonitorStatus.Ok, "reported Ok"), (monitor.Status, monitor.Info));
    }

    [Fact]
    public void Collector_IsCreatedListedChangedAndDeleted()
    {
        var monitorId = _api.CreateMonitor(_client, NewCode());
        var collector = new { monitorId, fetchingType = "SQL", fetchingArgs = "{}", intervall = "+T0:01", nextFetch = new DateTime(2027, 1, 1), nextReportDeadlineDelay = "+T0:10" };
        var id = _client.PostAsJsonAsync("/Collector", collector).Result.Content.ReadFromJsonAsync<int>().Result;
        Assert.Equal(CollectorType.SQL, Get<Collector[]>($"/Collector?monitorId={monitorId}").Single(c => c.Id == id).FetchingType);

        var change = new { id, monitorId, fetchingType = "PowerShell", fetchingArgs = "{}", intervall = "T08:00", nextFetch = new DateTime(2027, 1, 2), nextReportDeadlineDelay = "", failedCount = 0, lastKeyValue = "k" };
        Assert.True(_client.PutAsJsonAsync("/Collector", change).Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.Equal(("T08:00", CollectorType.PowerShell), Get<Collector[]>($"/Collector?monitorId={monitorId}").Single() is var c ? (c.intervall, c.FetchingType) : default);

        Assert.True(_client.DeleteAsync($"/Collector?id={id}").Result.Content.ReadFromJsonAsync<bool>().Result);
        Assert.Empty(Get<Collector[]>($"/Collector?monitorId={monitorId}"));
    }

    [Fact]
    public void Notification_AnswersTheStatus()
        => Assert.False(Get<Application.Models.NotificationStatus>("/Notification").IsLastError);
}
