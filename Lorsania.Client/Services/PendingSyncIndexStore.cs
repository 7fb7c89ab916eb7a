using System.Text.Json;

namespace Lorsania.Client.Services;

public class PendingSyncEntry
{
    public Guid SessionId { get; set; }
    public string WorkspacePath { get; set; } = "";
    public string CaseName { get; set; } = "";
    public DateTime ClosedUtc { get; set; }
    public DateTime? LastSyncAttemptUtc { get; set; }
    public string? LastSyncError { get; set; }
}

/// <summary>Small app-wide index (one file next to the app itself, not inside any case workspace) of every offline session closed but not yet confirmed synced.</summary>
public class PendingSyncIndexStore
{
    /// <summary>
    /// Sits in the application folder, so every workspace shares one list.
    /// </summary>
    private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "pending_sessions.json");

    public List<PendingSyncEntry> Load()
    {
        if (!File.Exists(FilePath)) return new List<PendingSyncEntry>();
        try
        {
            var json = File.ReadAllText(FilePath);
            return JsonSerializer.Deserialize<List<PendingSyncEntry>>(json) ?? new List<PendingSyncEntry>();
        }
        catch (JsonException)
        {
            // Treat a malformed index file as "no pending sessions" so callers keep
            // working — the underlying offline workspaces on disk are untouched. The file is
            // moved aside first, so the next save does not overwrite what it recorded.
            File.Move(FilePath, FilePath + ".corrupt", overwrite: true);
            return new List<PendingSyncEntry>();
        }
    }

    public void Save(List<PendingSyncEntry> entries)
    {
        // Overwrites the whole list; Add, Remove and UpdateAttempt each reload, change and save
        // it, so two calls at once can lose one change.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(entries));
    }

    /// <summary>
    /// Does not check for an existing SessionId, so adding the same session twice lists it twice.
    /// </summary>
    public void Add(PendingSyncEntry entry)
    {
        var all = Load();
        all.Add(entry);
        Save(all);
    }

    public void Remove(Guid sessionId)
    {
        var all = Load();
        // Removes every entry with this id, including duplicates.
        all.RemoveAll(e => e.SessionId == sessionId);
        Save(all);
    }

    public void UpdateAttempt(Guid sessionId, string error)
    {
        var all = Load();
        var entry = all.Find(e => e.SessionId == sessionId);
        // An unknown session id is ignored and nothing is written.
        if (entry == null) return;
        entry.LastSyncAttemptUtc = DateTime.UtcNow;
        entry.LastSyncError = error;
        Save(all);
    }
}
