/*
 * Picks the client's language, "es" or "en", and looks up display strings in the matching table.
 * The singleton reads a saved preference from a JSON file beside the executable when it is built.
 * If the preference is Auto, the language comes from the OS UI culture. SetPreference changes the
 * language, writes the file again, and raises change events so bound lookups re-read their text. A
 * lookup tries the current table, then the Spanish one, then falls back to the key itself.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Lorsania.Client.Localization;

public enum LanguagePreference { Auto, Spanish, English }

/// <summary>
/// Localización propia (español / inglés) con la preferencia de idioma
/// guardada en <c>language.json</c>.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    public LanguagePreference Preference { get; private set; }
    public string Language { get; private set; } = "es";

    private static readonly string FilePath =
        Path.Combine(AppContext.BaseDirectory, "language.json");
    /// <summary>
    /// Auto resolves to "es" only when the UI culture's two-letter code is in this list: "ca" gives
    /// "es", "de" gives "en".
    /// </summary>
    private static readonly string[] SpanishFamily = ["es", "ca", "gl", "eu", "an", "oc"];
    public static Loc Instance { get; } = new();

    private Loc()
    {
        // Load must run first, because Language is derived from the loaded preference.
        Preference = Load();
        Language = Resolve(Preference);
    }

    public string this[string key] => Translate(key);
    public static string T(string key, params object[] args) => Instance.Translate(key, args);

    /// <summary>
    /// Used to format arguments; every Language other than "es" gets en-GB.
    /// </summary>
    public static CultureInfo Culture =>
        CultureInfo.GetCultureInfo(Instance.Language == "es" ? "es-ES" : "en-GB");

    private string Translate(string key, params object[] args)
    {
        var dict = Language == "es" ? Strings.Es : Strings.En;
        // If a key is missing from both tables, the key text is shown instead of an error.
        if (!dict.TryGetValue(key, out var value) && !Strings.Es.TryGetValue(key, out value))
        {
            return key;
        }

        if (args.Length == 0)
        {
            return value;
        }

        // A placeholder with no matching argument, such as "{1}" with one argument, throws
        // FormatException, so the unformatted text is returned.
        try
        {
            return string.Format(Culture, value, args);
        }
        catch (FormatException)
        {
            return value;
        }
    }

    public void SetPreference(LanguagePreference preference)
    {
        // Skipping here avoids writing the file and raising events when the preference has not
        // changed.
        if (preference == Preference)
        {
            return;
        }

        Preference = preference;
        Language = Resolve(preference);
        Save(preference);
        // "Item" and "Item[]" tell indexer bindings that every key may have new text;
        // LanguageChanged is for listeners that do not bind.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        LanguageChanged?.Invoke();
    }

    private static string Resolve(LanguagePreference preference) => preference switch
    {
        LanguagePreference.Spanish => "es",
        LanguagePreference.English => "en",
        _ => Array.IndexOf(SpanishFamily, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant()) >= 0 ? "es" : "en"
    };

    private static LanguagePreference Load()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return LanguagePreference.Auto;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(FilePath));
            var value = document.RootElement.GetProperty("Preference").GetString();
            // TryParse also accepts numeric text such as "7"; IsDefined rejects values outside the
            // enum so they become Auto. A missing "Preference" property throws and is caught
            // below.
            return Enum.TryParse<LanguagePreference>(value, out var parsed) && Enum.IsDefined(parsed)
                ? parsed
                : LanguagePreference.Auto;
        }
        catch (Exception)
        {
            return LanguagePreference.Auto;
        }
    }

    private static void Save(LanguagePreference preference)
    {
        try
        {
            // Writes the single property Load reads back. Write failures are swallowed, so the new
            // preference still applies until the app exits.
            File.WriteAllText(FilePath, $"{{ \"Preference\": \"{preference}\" }}");
        }
        catch (Exception)
        {
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event Action? LanguageChanged;
}
