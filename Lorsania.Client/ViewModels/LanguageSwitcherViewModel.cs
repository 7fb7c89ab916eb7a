using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorsania.Client.Localization;

namespace Lorsania.Client.ViewModels;

/// <summary>A language switch (Auto / Español / English). It shows the current language as a
/// code, and in the list of options a checkmark marks the one that is active. Choosing one
/// applies it through the shared <c>Loc</c> instance.</summary>
public partial class LanguageSwitcherViewModel : ObservableObject
{
    /// <summary>Shared instance so every control that shows the switcher reacts to (and applies)
    /// the same language.</summary>
    public static LanguageSwitcherViewModel Instance { get; } = new();

    /// <summary>
    /// Private so the singleton is the only instance and the LanguageChanged handler is attached
    /// once; the handler is never removed, which is fine for an object that lives as long as the
    /// app.
    /// </summary>
    private LanguageSwitcherViewModel()
    {
        // Relabel whenever the language changes, wherever it was chosen.
        Loc.Instance.LanguageChanged += () =>
        {
            // Every label is raised, not just Code, because the checkmark moves and the Auto label
            // text itself is translated.
            OnPropertyChanged(nameof(Code));
            OnPropertyChanged(nameof(AutoLabel));
            OnPropertyChanged(nameof(SpanishLabel));
            OnPropertyChanged(nameof(EnglishLabel));
        };
    }

    /// <summary>The language in effect right now, in upper case.</summary>
    public string Code => Loc.Instance.Language.ToUpperInvariant();

    /// <summary>
    /// Only the Auto row is translated; the language names stay in their own language so either can
    /// be found whatever the current one is.
    /// </summary>
    public string AutoLabel => Mark(LanguagePreference.Auto, Loc.T("Lang_Auto"));
    public string SpanishLabel => Mark(LanguagePreference.Spanish, "Español");
    public string EnglishLabel => Mark(LanguagePreference.English, "English");

    /// <summary>A checkmark marks the row that is active (a spare space keeps the rest aligned).</summary>
    private static string Mark(LanguagePreference option, string label) =>
        (Loc.Instance.Preference == option ? "✓  " : "     ") + label;

    /// <summary>
    /// The commands only set the preference; the labels refresh through the LanguageChanged
    /// handler, not here.
    /// </summary>
    [RelayCommand]
    private void SetAuto() => Loc.Instance.SetPreference(LanguagePreference.Auto);

    [RelayCommand]
    private void SetSpanish() => Loc.Instance.SetPreference(LanguagePreference.Spanish);

    [RelayCommand]
    private void SetEnglish() => Loc.Instance.SetPreference(LanguagePreference.English);
}
