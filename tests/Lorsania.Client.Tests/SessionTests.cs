using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Xunit;

namespace Lorsania.Client.Tests;

/// <summary>
/// Case list, new case and a recorded session (Xvfb's DISPLAY) through MainWindowViewModel against
/// the stand-in API and TSA.
/// </summary>
public class SessionTests
{
    private readonly string _evidence = Path.Combine(Directory.CreateTempSubdirectory("lorsania-evidence-").FullName, "mensaje.eml");

    public SessionTests()
    {
        Ui.ClearClientFiles();
        Loc.Instance.SetPreference(LanguagePreference.English);
        // A new Guid in the body makes each upload's hash differ from earlier ones.
        File.WriteAllText(_evidence, "From: jefe@empresa.test\nSubject: despido\n\n" + Guid.NewGuid());
    }

    internal static async Task<MainWindowViewModel> SignedInAsync()
    {
        await StandIn.StartAsync();
        var vm = new MainWindowViewModel(await Accounts.SignInAnaAsync());
        await Ui.WaitUntil(() => vm.Cases.Count > 0);
        return vm;
    }

    private async Task<MainWindowViewModel> RecordingAsync(Guid? caseId = null)
    {
        var vm = await SignedInAsync();
        vm.SetStorageProvider(Picker.Choosing(file: _evidence));
        // With no caseId the first listed case is used; otherwise the case with that id.
        vm.SelectedCase = vm.Cases.First(c => caseId is null || c.Id == caseId);
        await vm.StartSessionCommand.ExecuteAsync(null);
        Assert.True(vm.IsRecording, vm.StatusText);
        return vm;
    }

    /// <summary>
    /// Finds the one stored artifact of a session whose is_session_video field equals
    /// bool.ToString(), "True" for the video and "False" otherwise; Single throws if there are none
    /// or several.
    /// </summary>
    private static JsonElement StoredArtifact(string? sessionId, bool video = false) =>
        StandIn.Records("artifacts").Single(a => a.GetProperty("SessionId").GetString() == sessionId
            && a.GetProperty("Fields").GetProperty("is_session_video").GetString() == video.ToString());

    private static string Field(JsonElement artifact, string name) => artifact.GetProperty("Fields").GetProperty(name).GetString()!;

    [AvaloniaFact]
    public async Task Case_list_holds_only_the_users_cases_and_the_cache_serves_when_offline()
    {
        await StandIn.StartAsync();
        var session = await Accounts.SignInAnaAsync();
        var vm = new MainWindowViewModel(session);
        await Ui.WaitUntil(() => vm.Cases.Count > 0);
        Assert.All(vm.Cases, c => Assert.Equal(Accounts.AnaId, c.ResponsibleUserId));
        Assert.DoesNotContain(vm.Cases, c => c.Name == "Web de la competencia");

        StandIn.Stop();
        // With the API stopped, a new view model falls back to the case cache left by the online
        // one, in the same order.
        var offline = new MainWindowViewModel(session);
        await Ui.WaitUntil(() => offline.StatusText == Loc.T("St_OfflineCases"));
        Assert.Equal(vm.Cases.Select(c => c.Id), offline.Cases.Select(c => c.Id));
    }

    [AvaloniaFact]
    public async Task New_case_needs_a_name_is_created_online_and_locally_without_connection()
    {
        var vm = await SignedInAsync();
        vm.ToggleNewCaseFormCommand.Execute(null);
        // An empty name gives the name-required error.
        await vm.CreateCaseCommand.ExecuteAsync(null);
        Assert.Equal(Strings.En["Main_CaseNameRequired"], vm.NewCaseError);

        vm.NewCaseName = "Fotos del almacén";
        await vm.CreateCaseCommand.ExecuteAsync(null);
        Assert.Equal("Fotos del almacén", vm.SelectedCase?.Name);
        Assert.Contains(StandIn.Records("cases"), c => c.GetProperty("Id").GetGuid() == vm.SelectedCase!.Id
            && c.GetProperty("ResponsibleUserId").GetGuid() == Accounts.AnaId);

        StandIn.Stop();
        vm.ToggleNewCaseFormCommand.Execute(null);
        vm.NewCaseName = "Caso sin red";
        await vm.CreateCaseCommand.ExecuteAsync(null);
        Assert.Equal("Caso sin red", vm.SelectedCase?.Name);
        // Offline, the case is still selected and kept in the case cache, with a status saying it
        // was made without a connection.
        Assert.Equal(Loc.T("St_CaseCreatedOffline"), vm.StatusText);
        Assert.Contains(new CaseCacheStore().TryLoad(), c => c.Name == "Caso sin red");
    }

    [AvaloniaFact]
    public async Task Start_session_registers_it_and_records_the_screen()
    {
        var vm = await RecordingAsync();
        Assert.Contains(StandIn.Records("sessions"), s => s.GetProperty("Id").GetString() == vm.SessionIdDisplay);
        Assert.Equal(Loc.T("St_SessionActive"), vm.StatusText);
        await Ui.WaitUntil(() => vm.RecordingTime != "00:00:00");
        // A live ffmpeg-linux process shows the screen is really being recorded.
        Assert.Contains(Process.GetProcessesByName("ffmpeg-linux"), p => !p.HasExited);
        await vm.CloseSessionCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Added_artifact_is_uploaded_with_its_chain_pair_and_a_TSA_token()
    {
        var vm = await RecordingAsync();
        await vm.AddArtifactCommand.ExecuteAsync(null);

        var card = Assert.Single(vm.Artifacts);
        Assert.Equal(Loc.T("Art_Uploaded"), card.UploadStatus);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(_evidence))).ToLowerInvariant(), card.Hash);
        var stored = StoredArtifact(vm.SessionIdDisplay);
        Assert.Equal(card.Hash, stored.GetProperty("Sha256").GetString());
        // For the first artifact the previous chain value is the session id itself, and the new
        // one is ComputeNext over it and the file hash.
        Assert.Equal(vm.SessionIdDisplay, Field(stored, "previous_local_chained_hash"));
        Assert.Equal(LocalChainHashService.ComputeNext(vm.SessionIdDisplay!, card.Hash), Field(stored, "local_chained_hash"));
        // The token is the stand-in TSA's reply, fingerprinted as stored.
        var token = File.ReadAllBytes(stored.GetProperty("TokenPath").GetString()!);
        Assert.Equal(HashService.ComputeSha256(token), Field(stored, "token_fingerprint"));
        Assert.Equal(card.TokenFingerprint, Field(stored, "token_fingerprint"));
        Assert.Equal(StandIn.Url + "/tsr", Field(stored, "tsa_url"));
        Assert.Equal("2.999.3161.1", Field(stored, "tsa_policy_id"));
        Assert.Equal("False", Field(stored, "timestamp_was_deferred"));
        Assert.InRange(card.TimestampUtc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        await vm.CloseSessionCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Artifact_of_a_Safelayer_case_asks_no_TSA()
    {
        var vm = await RecordingAsync(Accounts.SafelayerCaseId);
        int TsaCalls() { lock (StandIn.Log) return StandIn.Log.Count(l => l.Contains("TSA:")); }
        var before = TsaCalls();
        await vm.AddArtifactCommand.ExecuteAsync(null);

        var stored = StoredArtifact(vm.SessionIdDisplay);
        Assert.Equal("True", Field(stored, "timestamp_was_deferred"));
        Assert.Equal("", Field(stored, "token_fingerprint"));
        // No new TSA line: the Safelayer case's artifact is sent with a deferred stamp and no
        // token.
        Assert.Equal(before, TsaCalls());
        await vm.CloseSessionCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Artifact_refused_by_the_API_becomes_an_error_row()
    {
        var vm = await RecordingAsync();
        // The session is closed behind the client's back, so the upload gets 409.
        using var http = new HttpClient();
        // A second sign-in gives a separate token, with which the test closes the session itself.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (await Accounts.SignInAnaAsync()).AccessToken);
        (await http.PostAsync($"{StandIn.Url}/api/v1/sessions/{vm.SessionIdDisplay}/close", null)).EnsureSuccessStatusCode();

        await vm.AddArtifactCommand.ExecuteAsync(null);

        var row = Assert.Single(vm.Artifacts);
        Assert.StartsWith("⚠", row.UploadStatus);
        Assert.Equal("", row.Hash);
        // Only the part of St_ArtifactError before the error text is compared, as the error
        // wording comes from the refusal.
        Assert.StartsWith(Loc.T("St_ArtifactError", "mensaje.eml", "").TrimEnd(), vm.StatusText);
        await vm.CloseSessionCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Finish_registers_the_video_closes_the_session_and_writes_the_report_that_opens()
    {
        var vm = await RecordingAsync();
        // The wait gives the recording some length before it is closed.
        await Task.Delay(1500);
        await vm.CloseSessionCommand.ExecuteAsync(null);

        Assert.True(vm.SessionClosed);
        Assert.Equal(Loc.T("St_Closed", 1), vm.StatusText);
        var video = StoredArtifact(vm.SessionIdDisplay, video: true);
        Assert.Equal(vm.VideoHashDisplay, video.GetProperty("Sha256").GetString());
        Assert.NotEqual("", Field(video, "token_fingerprint"));
        var session = StandIn.Records("sessions").Single(s => s.GetProperty("Id").GetString() == vm.SessionIdDisplay);
        Assert.NotEqual(JsonValueKind.Null, session.GetProperty("ClosedUtc").ValueKind);

        Assert.Equal($"informe_{vm.SessionIdDisplay}.html", Path.GetFileName(vm.ReportPath));
        var report = File.ReadAllText(vm.ReportPath!);
        Assert.Contains(video.GetProperty("FileName").GetString()!, report);
        Assert.Contains(Loc.T("Rep_RecorderCapture", "x11grab"), report);
        // The first 40 characters of the no-video warning are enough to show it is absent.
        Assert.DoesNotContain(Loc.T("Rep_NoVideo")[..40], report);

        using var handler = Ui.InstallSystemHandler();
        vm.OpenReportCommand.Execute(null);
        await Ui.WaitUntil(() => File.Exists(handler.OpenedFile));
        Assert.Equal(vm.ReportPath, File.ReadAllText(handler.OpenedFile).Trim());
    }

    [AvaloniaFact]
    public async Task Finish_pressed_again_after_a_failed_close_registers_the_video_once()
    {
        var vm = await RecordingAsync();
        await Task.Delay(1500);
        // The API goes down after the video upload, just as the session is being closed.
        var down = false;
        // The flag makes this fire once, on the first St_Closing status.
        vm.PropertyChanged += (_, e) =>
        {
            if (!down && e.PropertyName == nameof(vm.StatusText) && vm.StatusText == Loc.T("St_Closing")) { down = true; StandIn.Stop(); }
        };
        await vm.CloseSessionCommand.ExecuteAsync(null);
        Assert.False(vm.SessionClosed);

        await StandIn.StartAsync();
        await vm.CloseSessionCommand.ExecuteAsync(null);

        Assert.True(vm.SessionClosed, vm.StatusText);
        // Single would throw on a second video record, so the retry did not upload the video
        // again; the view model also lists one artifact row.
        Assert.Equal(vm.VideoHashDisplay, StoredArtifact(vm.SessionIdDisplay, video: true).GetProperty("Sha256").GetString());
        Assert.Single(vm.Artifacts);
    }

    [AvaloniaFact]
    public async Task A_lost_recording_finishes_without_video_and_the_report_warns()
    {
        var vm = await RecordingAsync();
        // Killing the recorder from outside makes the view model notice the loss and stop
        // recording on its own.
        foreach (var ffmpeg in Process.GetProcessesByName("ffmpeg-linux")) ffmpeg.Kill();
        await Ui.WaitUntil(() => !vm.IsRecording);
        Assert.Equal(Loc.T("St_RecordingLost", Loc.T("Rec_Died")), vm.StatusText);

        await vm.CloseSessionCommand.ExecuteAsync(null);

        // Closing still succeeds, with no video hash and a report that warns.
        Assert.Equal(Loc.T("St_ClosedNoVideo", 0), vm.StatusText);
        Assert.Null(vm.VideoHashDisplay);
        Assert.Contains(Loc.T("Rep_NoVideo")[..40], File.ReadAllText(vm.ReportPath!));
    }
}
