using Avalonia.Headless.XUnit;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Xunit;

namespace Lorsania.Client.Tests;

public class ErrorReportTests
{
    public ErrorReportTests() => Ui.ClearClientFiles();

    private static bool Delivered(string message) => StandIn.Records("client-errors").Any(r => r.GetProperty("Message").GetString() == message);

    [AvaloniaFact]
    public async Task Report_reaches_the_API_with_the_case_and_session_context()
    {
        await StandIn.StartAsync();
        ErrorReporter.SetToken(null);
        var caseId = Guid.NewGuid();
        var sessionId = Guid.NewGuid();
        ErrorReporter.SetContext(caseId, sessionId);
        var message = "upload failed " + Guid.NewGuid();

        ErrorReporter.Report("add-artifact", new InvalidOperationException(message));

        await Ui.WaitUntil(() => Delivered(message));
        var report = StandIn.Records("client-errors").Single(r => r.GetProperty("Message").GetString() == message);
        Assert.Equal(caseId, report.GetProperty("CaseId").GetGuid());
        Assert.Equal(sessionId, report.GetProperty("SessionId").GetGuid());
        Assert.Equal("add-artifact", report.GetProperty("Operation").GetString());
        // ErrorReporter is used statically here, so its context would otherwise carry into later
        // tests.
        ErrorReporter.SetContext();
    }

    [AvaloniaFact]
    public async Task Report_waits_while_the_API_is_down_and_goes_when_the_main_window_opens()
    {
        await StandIn.StartAsync();
        var login = await Accounts.SignInAnaAsync();
        StandIn.Stop();
        var queue = Path.Combine(AppContext.BaseDirectory, "pending_errors.json");
        var message = "queued " + Guid.NewGuid();

        ErrorReporter.Report("report", message);
        await Ui.WaitUntil(() => File.Exists(queue) && File.ReadAllText(queue).Contains(message));

        await StandIn.StartAsync();
        // Making the view model alone is enough to send the queued report; the queue file then
        // goes away.
        _ = new MainWindowViewModel(login);
        await Ui.WaitUntil(() => Delivered(message));
        await Ui.WaitUntil(() => !File.Exists(queue));
    }

    [AvaloniaFact]
    public async Task Report_refused_by_the_API_is_not_queued()
    {
        await StandIn.StartAsync();
        ErrorReporter.SetToken("not-a-token");
        var message = "refused " + Guid.NewGuid();

        ErrorReporter.Report("report", message);

        await Ui.WaitUntil(() => { lock (StandIn.Log) return StandIn.Log.Any(l => l.Contains("refused (401): client error report")); });
        // The short pause gives any late queuing time to show before the file is checked.
        await Task.Delay(200);
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "pending_errors.json")));
        ErrorReporter.SetToken(null);
    }
}
