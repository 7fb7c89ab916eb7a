using System.IO;
using System.Text.Json;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

/// <summary>Persists the auth token between runs so the user stays signed in.</summary>
public class SessionStore
{
    // File sits next to the executable.
    private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "session.json");

    public void Save(LoginResponse session)
    {
        var json = JsonSerializer.Serialize(session);
        // The token is stored as plain JSON; Clear deletes it on sign-out.
        File.WriteAllText(FilePath, json);
    }

    /// <summary>Returns a still-valid session, or null if none/expired.</summary>
    public LoginResponse? TryLoad()
    {
        if (!File.Exists(FilePath)) return null;
        try
        {
            var json = File.ReadAllText(FilePath);
            var session = JsonSerializer.Deserialize<LoginResponse>(json);
            // A session expiring within one minute counts as expired, so a token isn't used just
            // before it lapses.
            if (session == null || session.ExpiresUtc <= DateTime.UtcNow.AddMinutes(1))
                return null;
            return session;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public void Clear()
    {
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
}
