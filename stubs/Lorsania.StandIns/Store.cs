// Stand-in for the evidence API's storage; not the real server. Everything it receives is kept
// under one data folder (one JSON record per case, session, artifact and error report, the
// artifact files beside them), so a restart keeps it.
using System.Collections.Concurrent;
using System.Text.Json;
using Lorsania.Shared;

namespace Lorsania.StandIns;

public record Account(string Password, UserSummary User);

public record Seed(List<Account> Users, List<CaseSummary> Cases);

public record IssuedToken(Guid UserId, DateTime ExpiresUtc);

public record StoredArtifact(
    Guid Id,
    Guid SessionId,
    string FileName,
    string StoredPath,
    long SizeBytes,
    string Sha256,
    string? TokenPath,
    Dictionary<string, string> Fields,
    DateTime ReceivedUtc);

public sealed class Store
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly object _gate = new();
    private readonly List<Account> _accounts;

    public string DataPath { get; }
    public ConcurrentDictionary<Guid, CaseSummary> Cases { get; } = new();
    public ConcurrentDictionary<Guid, SessionSummary> Sessions { get; } = new();
    public ConcurrentDictionary<Guid, StoredArtifact> Artifacts { get; } = new();
    private readonly Dictionary<string, IssuedToken> _tokens;

    public Store(string dataPath, string seedPath)
    {
        DataPath = Path.GetFullPath(dataPath);
        foreach (var folder in new[] { "cases", "sessions", "artifacts", "files", "client-errors" })
            Directory.CreateDirectory(Path.Combine(DataPath, folder));

        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath))!;
        _accounts = seed.Users;
        // Seeded cases are written once, so a case the client updated later is not reset.
        foreach (var seeded in seed.Cases)
        {
            if (!File.Exists(RecordPath("cases", seeded.Id))) Write("cases", seeded.Id, seeded);
        }

        Load("cases", Cases);
        Load("sessions", Sessions);
        Load("artifacts", Artifacts);
        var tokensPath = Path.Combine(DataPath, "tokens.json");
        _tokens = File.Exists(tokensPath)
            ? JsonSerializer.Deserialize<Dictionary<string, IssuedToken>>(File.ReadAllText(tokensPath))!
            : new();
    }

    public Account? FindAccount(string email, string password) =>
        _accounts.Find(a => string.Equals(a.User.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);

    public LoginResponse IssueToken(UserSummary user)
    {
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        var expires = DateTime.UtcNow.AddHours(12);
        lock (_gate)
        {
            _tokens[token] = new IssuedToken(user.Id, expires);
            File.WriteAllText(Path.Combine(DataPath, "tokens.json"), JsonSerializer.Serialize(_tokens, Json));
        }
        return new LoginResponse(token, expires, user);
    }

    /// <summary>The user behind a bearer token this stand-in issued and that has not expired.</summary>
    public UserSummary? UserForToken(string token)
    {
        lock (_gate)
        {
            if (!_tokens.TryGetValue(token, out var issued) || issued.ExpiresUtc <= DateTime.UtcNow) return null;
            return _accounts.Find(a => a.User.Id == issued.UserId)?.User;
        }
    }

    public void Save(CaseSummary value) { Cases[value.Id] = value; Write("cases", value.Id, value); }

    public void Save(SessionSummary value) { Sessions[value.Id] = value; Write("sessions", value.Id, value); }

    public void Save(StoredArtifact value) { Artifacts[value.Id] = value; Write("artifacts", value.Id, value); }

    public void Save(ClientErrorReport value) => Write("client-errors", Guid.NewGuid(), value);

    private string RecordPath(string folder, Guid id) => Path.Combine(DataPath, folder, $"{id}.json");

    private void Write<T>(string folder, Guid id, T value) =>
        File.WriteAllText(RecordPath(folder, id), JsonSerializer.Serialize(value, Json));

    private void Load<T>(string folder, ConcurrentDictionary<Guid, T> into)
    {
        foreach (var path in Directory.EnumerateFiles(Path.Combine(DataPath, folder), "*.json"))
            into[Guid.Parse(Path.GetFileNameWithoutExtension(path))] = JsonSerializer.Deserialize<T>(File.ReadAllText(path))!;
    }
}
