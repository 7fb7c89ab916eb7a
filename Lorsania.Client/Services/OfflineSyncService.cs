using Lorsania.Client.Localization;

namespace Lorsania.Client.Services;

public record SyncResult(bool Success, string? Error);

/// <summary>
/// Replays one pending offline session against the server once connectivity is
/// back, driven entirely off its OfflineManifest (the single source of truth for
/// what was created offline, including the exact case/session GUIDs).
///
/// An artifact already marked Synced in the manifest is never uploaded again.
/// </summary>
public class OfflineSyncService
{
    private readonly ApiService _api;
    private readonly PendingSyncIndexStore _index;

    public OfflineSyncService(ApiService api)
    {
        _api = api;
        _index = new PendingSyncIndexStore();
    }

    /// <summary>Syncs one pending entry, marking its manifest bookkeeping as it goes so a crash mid-sync can retry later without duplicating already-uploaded artifacts.</summary>
    public async Task<SyncResult> SyncAsync(PendingSyncEntry entry, Action<string>? onProgress = null)
    {
        // Any exception, including one from Load or an upload, ends in Fail, which records the
        // error in the pending index and leaves the entry for a later pass.
        try
        {
            if (!Directory.Exists(entry.WorkspacePath))
                return Fail(entry, Loc.T("Sync_NoWorkspace", entry.WorkspacePath));

            var store = OfflineManifestStore.Load(entry.WorkspacePath);
            var manifest = store.Manifest;

            onProgress?.Invoke(Loc.T("Sync_Case", manifest.Case.Name));
            // The offline GUIDs and creation times are sent as they are, so the server records
            // keep the ids used while offline; a retry sends the same case and session again.
            await _api.CreateCaseAsync(
                manifest.Case.Name,
                manifest.Case.Description,
                manifest.Case.Id,
                manifest.Case.CreatedUtc);

            onProgress?.Invoke(Loc.T("Sync_Session"));
            await _api.CreateSessionAsync(
                manifest.Session.Id,
                manifest.Session.CaseId,
                manifest.Session.ExaminerName,
                manifest.Session.TargetMachineDescription,
                manifest.Session.CreatedUtc);

            foreach (var artifact in manifest.Artifacts)
            {
                // Needed because a retry re-runs the whole loop from the first artifact.
                if (artifact.Synced) continue; // do not double-submit what the server already has

                onProgress?.Invoke(Loc.T("Sync_Artifact", artifact.Index, artifact.FileName));

                var token = new TimestampResult(
                    artifact.TimestampUtc,
                    artifact.TokenFingerprint,
                    artifact.PolicyId,
                    artifact.TsaUrl,
                    Convert.FromBase64String(artifact.RawTokenBase64));

                await _api.UploadArtifactAsync(
                    manifest.Session.Id,
                    artifact.Id,
                    artifact.Index,
                    artifact.LocalBlobPath,
                    artifact.Hash,
                    token,
                    artifact.TimestampWasDeferred,
                    artifact.IsSessionVideo,
                    artifact.ToSourceMetadata(),
                    artifact.LocalChainedHash,
                    artifact.PreviousLocalChainedHash,
                    artifact.FileName);

                // Marked and saved right after each upload, so a failure later in the loop still
                // remembers every artifact already sent.
                store.MarkArtifactSynced(artifact.Id);
            }

            onProgress?.Invoke(Loc.T("Sync_Closing"));
            // Reached only after every artifact was uploaded or already marked synced.
            await _api.CloseSessionAsync(manifest.Session.Id);

            // Only remove the pending-index entry once the server has actually closed the
            // session, so a failed close is retried on the next sync pass.
            _index.Remove(entry.SessionId);
            return new SyncResult(true, null);
        }
        catch (Exception ex)
        {
            return Fail(entry, ex.Message);
        }
    }

    private SyncResult Fail(PendingSyncEntry entry, string error)
    {
        // The index entry stays in place; only its last attempt time and error change.
        _index.UpdateAttempt(entry.SessionId, error);
        return new SyncResult(false, error);
    }
}
