/*
 * Stores the user's theme choice as a small JSON file in the application directory and applies it
 * to the running Avalonia application. Load falls back to Auto when the file is missing,
 * unreadable, or names no defined value. Load and Save write failures to debug output instead of
 * throwing.
 */
using Avalonia;
using Avalonia.Styling;
using System.IO;
using System.Text.Json;
using System.Diagnostics;

namespace Lorsania.Client.Services;

public enum ThemePreference { Auto, Light, Dark }

public class ThemeService
{
    private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "theme.json");

    public ThemePreference Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return ThemePreference.Auto;
            using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            var str = doc.RootElement.GetProperty("Preference").GetString();
            // Enum.IsDefined rejects numeric strings such as "7", which TryParse alone would
            // accept as an out-of-range value.
            return Enum.TryParse<ThemePreference>(str, out var p) && Enum.IsDefined(p)
                ? p : ThemePreference.Auto;
        }
        catch (Exception ex) { Debug.WriteLine($"[theme] load failed: {ex.Message}"); return ThemePreference.Auto; }
    }

    public void Save(ThemePreference preference)
    {
        try { File.WriteAllText(FilePath, $"{{ \"Preference\": \"{preference}\" }}"); }
        catch (Exception ex) { Debug.WriteLine($"[theme] save failed: {ex.Message}"); }
    }

    public static void Apply(ThemePreference preference)
    {
        // Without a current application there is nothing to theme, so the call does nothing.
        if (Avalonia.Application.Current is not { } app) return;
        app.RequestedThemeVariant = preference switch
        {
            ThemePreference.Light => ThemeVariant.Light,
            ThemePreference.Dark => ThemeVariant.Dark,
            _ => ThemeVariant.Default  // Default follows the OS preference at runtime
        };
    }
}
