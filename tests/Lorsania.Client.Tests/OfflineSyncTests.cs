/*
 * Runs an offline session end to end: with the API down, a session is recorded into a local
 * workspace with deferred timestamps and listed as pending sync, and a view model built once the
 * API is back delivers it. A second test shows that a pending entry whose workspace is gone keeps
 * its error and stays listed.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Xunit;

namespace Lorsania.Client.Tests;

public class OfflineSyncTests
{
    public OfflineSyncTests()
    {
        Ui.ClearClientFiles();
        Loc.Instance.SetPreference(LanguagePreference.English);
    }

    [AvaloniaFact]
    public async Task Offline_session_goes_to_the_workspace_and_syncs_once_the_API_is_back()
    {
        var evidence = Path.Combine(Directory.CreateTempSubdirectory("lorsania-evidence-").FullName, "captura.png");
        // Random content keeps this artifact's hash apart from any stored by earlier runs.
        File.WriteAllBytes(evidence, Guid.NewGuid().ToByteArray());
        var workspace = Directory.CreateTempSubdirectory("lorsania-workspace-").FullName;
        await StandIn.StartAsync();
        var login = await Accounts.SignInAnaAsync();
        var vm = new MainWindowViewModel(login);
        await Ui.WaitUntil(() => vm.Cases.Count > 0);
        vm.SetStorageProvider(Picker.Choosing(file: evidence, folder: workspace));
        vm.SelectedCase = vm.Cases[0];

        // Cases are loaded while online; only then is the API stopped, so the session starts
        // offline.
        StandIn.Stop();
        await vm.StartSessionCommand.ExecuteAsync(null);
        Assert.True(vm.IsOfflineSession && vm.IsRecording, vm.StatusText);
        await vm.AddArtifactCommand.ExecuteAsync(null);
        Assert.Equal(Loc.T("Art_SavedLocally"), vm.Artifacts[0].UploadStatus);
        Assert.True(vm.Artifacts[0].IsOfflineCapture);
        await vm.CloseSessionCommand.ExecuteAsync(null);

        // The TSA was out of reach too, so both entries wait with a deferred stamp.
        var manifest = OfflineManifestStore.Load(workspace).Manifest;
        Assert.NotNull(manifest.ClosedUtc);
        Assert.Equal(2, manifest.Artifacts.Count);
        Assert.All(manifest.Artifacts, a => Assert.True(a.TimestampWasDeferred && File.Exists(a.LocalBlobPath)));
        Assert.Contains(Loc.T("Rep_Deferred"), File.ReadAllText(vm.ReportPath!));
        // The report is written inside the chosen workspace.
        Assert.StartsWith(workspace, vm.ReportPath);
        // The closed offline session is counted as one pending sync.
        Assert.Equal(1, vm.PendingSyncCount);

        // At the next start with the API back, the pending session is delivered.
        await StandIn.StartAsync();
        // Only constructing a new view model with the API back starts the sync; no command is run.
        var next = new MainWindowViewModel(login);
        await Ui.WaitUntil(() => next.PendingSyncCount == 0 && next.StatusText == Loc.T("St_AutoSynced"));
        var stored = StandIn.Records("artifacts").Where(a => a.GetProperty("SessionId").GetString() == vm.SessionIdDisplay).ToList();
        Assert.Equal(manifest.Artifacts.Select(a => a.Hash).Order(), stored.Select(a => a.GetProperty("Sha256").GetString()).Order());
        Assert.All(OfflineManifestStore.Load(workspace).Manifest.Artifacts, a => Assert.True(a.Synced));
        var session = StandIn.Records("sessions").Single(s => s.GetProperty("Id").GetString() == vm.SessionIdDisplay);
        Assert.NotEqual(JsonValueKind.Null, session.GetProperty("ClosedUtc").ValueKind);
        // Delivery also empties the pending sync index.
        Assert.Empty(new PendingSyncIndexStore().Load());
    }

    [AvaloniaFact]
    public async Task Failed_sync_keeps_the_entry_with_its_error()
    {
        await StandIn.StartAsync();
        var missing = Path.Combine(Path.GetTempPath(), "lorsania-missing-" + Guid.NewGuid());
        // A pending entry pointing at a workspace folder that does not exist.
        new PendingSyncIndexStore().Add(new PendingSyncEntry { SessionId = Guid.NewGuid(), WorkspacePath = missing, CaseName = "Caso perdido" });
        var vm = new MainWindowViewModel(await Accounts.SignInAnaAsync());
        // The view model already tries the sync on construction; its recorded error is waited for
        // before the manual retry.
        await Ui.WaitUntil(() => new PendingSyncIndexStore().Load()[0].LastSyncError != null);

        await vm.SyncPendingSessionsCommand.ExecuteAsync(null);

        // The retry fails the same way: one entry stays, its error names the missing folder and
        // the status names the case.
        var entry = Assert.Single(new PendingSyncIndexStore().Load());
        Assert.Equal(Loc.T("Sync_NoWorkspace", missing), entry.LastSyncError);
        Assert.Equal(1, vm.PendingSyncCount);
        Assert.Equal(Loc.T("St_SyncFailed", "Caso perdido", entry.LastSyncError), vm.StatusText);
    }
}
