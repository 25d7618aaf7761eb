/*
 * Tests the error mails that NotificationManager.CheckForErrors sends to the fake SMTP server held
 * by ApiFixture. A monitor reported as Error is mailed as an HTML table row once, and again only
 * after it recovers and fails anew. A send that fails marks nothing, so the next check retries it.
 * The constructor clears the shared server's inbox, so each test counts only its own mail.
 */
using System.Net.Http.Json;
using Application.Interfaces;
using Application.Managers;
using Application.Models;
using Domain.Models;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using Xunit;

namespace Tests;

[Collection("Api")]
public class NotificationTests
{
    private readonly ApiFixture _api;
    private readonly HttpClient _client;

    public NotificationTests(ApiFixture api)
    {
        _api = api;
        _client = api.CreateClient();
        _api.Smtp.ClearReceivedEmail();
    }

    private void CheckForErrors()
    {
        using var scope = _api.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<NotificationManager>().CheckForErrors();
        Thread.Sleep(20);
    }

    /// <summary>
    /// Adds a monitor under a fresh random code and reports it as Error through the API.
    /// </summary>
    private string ReportError()
    {
        var code = "N" + Guid.NewGuid().ToString("N")[..12];
        _api.CreateMonitor(_client, code);
        _api.Report(_client, code, "Error").EnsureSuccessStatusCode();
        return code;
    }

    private NotificationStatus Status() => _client.GetFromJsonAsync<NotificationStatus>("/Notification").Result!;

    private string[] MailBodies() => _api.Smtp.ReceivedEmail.Select(m => m.MessageParts[0].BodyData).ToArray();

    [Fact]
    public void NewError_IsMailedOnce_AndAgainAfterTheMonitorRecovers()
    {
        var code = ReportError();
        CheckForErrors();

        var mail = Assert.Single(_api.Smtp.ReceivedEmail);
        Assert.Equal("operator@localhost", mail.ToAddresses.Single().Address);
        // Carriage returns are stripped so the match holds for either line ending. The title and
        // info cells come from what the fixture's helpers set on the monitor.
        Assert.Contains($"<td>{code}</td>\n<td>Title {code}</td>\n<td class='Bold'>Error</td>\n<td>reported Error</td>", mail.MessageParts[0].BodyData.Replace("\r", ""));
        var reported = Status();
        Assert.True(reported.LastNotification > DateTime.Now.AddMinutes(-1));
        // A successful send leaves IsLastError false and sets LastNotification.
        Assert.False(reported.IsLastError);

        // A second check finds nothing new to mail but still moves LastCheck forward.
        CheckForErrors();
        Assert.Single(_api.Smtp.ReceivedEmail);
        Assert.True(Status().LastCheck > reported.LastCheck);

        // Reporting Ok and then Error again turns the monitor into a new error, which produces a
        // second mail.
        _api.Report(_client, code, "Ok").EnsureSuccessStatusCode();
        CheckForErrors();
        _api.Report(_client, code, "Error").EnsureSuccessStatusCode();
        CheckForErrors();
        Assert.Equal(2, _api.Smtp.ReceivedEmailCount);
        Assert.Contains($"<td>{code}</td>", MailBodies()[1]);
    }

    [Fact]
    public void MonitorWithoutDates_IsListedWithEmptyCells()
    {
        using var scope = _api.Services.CreateScope();
        // The monitor has null date values; the assertion pins the empty cells and the empty class
        // attribute written for them.
        var monitor = new Monitor(1, "M1", "Title", "Description", MonitorStatus.Error, "new", null, null, null) { Id = 1, Code = "M1", Title = "Title", Description = "Description" };
        var body = scope.ServiceProvider.GetRequiredService<INotificationService>().FormatNotificationMailBody(new[] { monitor });
        Assert.Contains("<td>new</td>\n<td></td>\n<td class=''></td>", body.Replace("\r", ""));
    }

    [Fact]
    public void WithoutSmtpServer_NothingIsMarked_SoTheNextCheckMailsIt()
    {
        var code = ReportError();
        // With the server stopped the send fails. The fixture then gets a fresh server on the same
        // port so that later tests can use it.
        _api.Smtp.Stop();
        CheckForErrors();
        _api.Smtp = SimpleSmtpServer.Start(_api.SmtpPort);

        CheckForErrors();
        Assert.Contains($"<td>{code}</td>", Assert.Single(MailBodies()));
    }
}
