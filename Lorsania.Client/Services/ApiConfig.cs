using System;
using System.IO;
using System.Text.Json;

namespace Lorsania.Client.Services;

/// <summary>
/// Central place for the API base URL.
/// Set ApiBaseUrl (and TsaUrl) in settings.json next to the executable to override the defaults.
/// </summary>
internal static class ApiConfig {
    private const string DefaultBaseUrl = "https://api.evidence.example";
    private const string SettingsFileName = "settings.json";

    public static string BaseUrl { get; } = ReadUrl("ApiBaseUrl")?.GetLeftPart(UriPartial.Authority) ?? DefaultBaseUrl;

    /// <summary>
    /// TsaUrl in settings.json: the RFC 3161 time-stamping authority; null keeps TimestampService's
    /// default.
    /// </summary>
    public static string? TsaUrl { get; } = ReadUrl("TsaUrl")?.AbsoluteUri;

    private static Uri? ReadUrl(string name) {
        try {
            var path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
            if (File.Exists(path)) {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty(name, out var value)
                    && value.ValueKind == JsonValueKind.String
                    && Uri.TryCreate(value.GetString(), UriKind.Absolute, out var uri)
                    && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)) {
                    return uri;
                }
            }
        } catch {
            // Fall through to the default if the settings file is malformed.
        }
        // Reached when the file is missing, unparsable, lacks a string value, or holds a
        // non-http(s) or relative URL.
        return null;
    }
}
