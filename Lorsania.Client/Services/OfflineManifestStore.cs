using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorsania.Client.Services;

public record OfflineCaseInfo(Guid Id, string Name, string Description, DateTime CreatedUtc);

public record OfflineSessionInfo(Guid Id, Guid CaseId, string ExaminerName, string TargetMachineDescription, DateTime CreatedUtc);

/// <summary>
/// One manifest row per captured item; Synced is the only field changed after it is added.
/// </summary>
public class OfflineArtifactEntry
{
    public Guid Id { get; set; }
    /// <summary>
    /// The sync step sends this value to the server as the artifact's index, so it must stay stable
    /// once written.
    /// </summary>
    public int Index { get; set; } // position within the offline session
    public string FileName { get; set; } = "";
    public string LocalBlobPath { get; set; } = ""; // path of the blob inside the offline workspace
    public string Hash { get; set; } = "";
    public DateTime TimestampUtc { get; set; }
    public bool TimestampWasDeferred { get; set; }
    public string TokenFingerprint { get; set; } = "";
    public string PolicyId { get; set; } = "";
    public string TsaUrl { get; set; } = "";

    /// <summary>Local-only chained hash, never verified against a TSA.</summary>
    public string LocalChainedHash { get; set; } = "";
    /// <summary>
    /// Stores the link this entry was chained from, so each entry can be rechecked alone with
    /// LocalChainHashService.ComputeNext.
    /// </summary>
    public string PreviousLocalChainedHash { get; set; } = "";
    /// <summary>
    /// Sync decodes this with Convert.FromBase64String, so an empty string yields an empty token
    /// rather than an error.
    /// </summary>
    public string RawTokenBase64 { get; set; } = "";
    public bool IsSessionVideo { get; set; }
    public bool Synced { get; set; }

    /// <summary>Forensic source file metadata (original creation/modification/access dates and source path). Optional.</summary>
    public DateTime? SourceCreatedUtc { get; set; }
    public DateTime? SourceModifiedUtc { get; set; }
    public DateTime? SourceAccessedUtc { get; set; }
    public string? SourcePath { get; set; }

    /// <summary>
    /// Returns null only when all four source fields are null, so an entry without any source data
    /// uploads no metadata object.
    /// </summary>
    public SourceFileMetadata? ToSourceMetadata()
    {
        if (SourceCreatedUtc is null && SourceModifiedUtc is null && SourceAccessedUtc is null && SourcePath is null)
            return null;
        return new SourceFileMetadata(SourceCreatedUtc, SourceModifiedUtc, SourceAccessedUtc, SourcePath);
    }
}

public class OfflineManifest
{
    /// <summary>
    /// Written into every manifest so a later reader can tell which layout it holds.
    /// </summary>
    public int SchemaVersion { get; set; } = 1;
    public OfflineCaseInfo Case { get; set; } = null!;
    public OfflineSessionInfo Session { get; set; } = null!;
    public List<OfflineArtifactEntry> Artifacts { get; set; } = new();
    public DateTime? ClosedUtc { get; set; }
}

/// <summary>
/// Builds and reads the JSON manifest for one offline workspace.
/// The manifest is the single source of truth the sync step reads later on: it
/// lists every artifact (blob path, hash, RFC 3161 token) plus the
/// case/session metadata, so the sync logic stays simple — read one JSON file,
/// upload each artifact.
/// </summary>
public class OfflineManifestStore
{
    private const string ManifestFileName = "manifest.json";

    public string WorkspacePath { get; }
    public OfflineManifest Manifest { get; }

    private OfflineManifestStore(string workspacePath, OfflineManifest manifest)
    {
        WorkspacePath = workspacePath;
        Manifest = manifest;
    }

    /// <summary>
    /// Creates the artifacts folder up front because CopyArtifactIntoWorkspace copies into it
    /// without creating it, and saves at once so Load works even before any artifact exists.
    /// </summary>
    public static OfflineManifestStore Create(string workspacePath, OfflineCaseInfo @case, OfflineSessionInfo session)
    {
        Directory.CreateDirectory(workspacePath);
        Directory.CreateDirectory(Path.Combine(workspacePath, "artifacts"));

        var manifest = new OfflineManifest { Case = @case, Session = session };
        var store = new OfflineManifestStore(workspacePath, manifest);
        store.Save();
        return store;
    }

    public static OfflineManifestStore Load(string workspacePath)
    {
        var path = Path.Combine(workspacePath, ManifestFileName);
        var json = File.ReadAllText(path);
        // A manifest file holding JSON null throws here instead of handing back a store with no
        // manifest.
        var manifest = JsonSerializer.Deserialize<OfflineManifest>(json)
            ?? throw new InvalidOperationException($"Manifest inválido en {path}.");
        return new OfflineManifestStore(workspacePath, manifest);
    }

    /// <summary>Copies an artifact blob into this workspace so the workspace is self-contained for a later sync.</summary>
    public string CopyArtifactIntoWorkspace(Guid artifactId, string sourcePath, SourceFileMetadata? source = null)
    {
        var fileName = Path.GetFileName(sourcePath);
        // Prefixing the artifact id keeps two sources with the same file name from overwriting
        // each other in the workspace.
        var destination = Path.Combine(WorkspacePath, "artifacts", $"{artifactId}_{fileName}");
        File.Copy(sourcePath, destination, overwrite: true);
        // Runs after the copy so the copy's own write does not leave the new file's dates in place
        // of the source dates.
        SourceFileMetadataReader.ApplyTo(destination, source);
        return destination;
    }

    public void AddArtifact(OfflineArtifactEntry entry)
    {
        Manifest.Artifacts.Add(entry);
        Save();
    }

    /// <summary>
    /// An unknown id changes nothing but the manifest is still saved.
    /// </summary>
    public void MarkArtifactSynced(Guid artifactId)
    {
        var entry = Manifest.Artifacts.Find(a => a.Id == artifactId);
        if (entry is not null) entry.Synced = true;
        Save();
    }

    public void MarkClosed(DateTime closedUtc)
    {
        Manifest.ClosedUtc = closedUtc;
        Save();
    }

    /// <summary>
    /// Rewrites the whole file on every change, so each Add or Mark call persists immediately.
    /// </summary>
    public void Save()
    {
        var json = JsonSerializer.Serialize(Manifest);
        File.WriteAllText(Path.Combine(WorkspacePath, ManifestFileName), json);
    }
}
