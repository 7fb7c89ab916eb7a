/*
 * Holds the single app-wide theme preference, loaded from ThemeService when it is constructed, and
 * exposes it to the UI as flags and a localized label. Cycle steps the preference, applies it and
 * then saves it. ApplySaved applies the loaded value without saving it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;

namespace Lorsania.Client.ViewModels;

/// <summary>Lighting mode switcher (Auto / Light / Dark).</summary>
public partial class ThemeSwitcherViewModel : ObservableObject {
    public static ThemeSwitcherViewModel Instance { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Label))]
    [NotifyPropertyChangedFor(nameof(IsAuto))]
    [NotifyPropertyChangedFor(nameof(IsLight))]
    [NotifyPropertyChangedFor(nameof(IsDark))]
    private ThemePreference _preference;

    public bool IsAuto => Preference == ThemePreference.Auto;
    public bool IsLight => Preference == ThemePreference.Light;
    public bool IsDark => Preference == ThemePreference.Dark;

    public string Label {
        get {
            var key = Preference switch {
                ThemePreference.Light => "Theme_Light",
                ThemePreference.Dark => "Theme_Dark",
                _ => "Theme_Auto"
            };
            return Loc.T("Theme_Label", Loc.T(key));
        }
    }

    private readonly ThemeService _service = new();

    private ThemeSwitcherViewModel() {
        // Assigning the field directly skips change notifications, and nothing can be subscribed
        // yet inside the private constructor.
        _preference = _service.Load();
        // Label depends on the current language, so its change is raised again whenever the
        // language changes.
        Loc.Instance.LanguageChanged += () => OnPropertyChanged(nameof(Label));
    }

    public void ApplySaved() => ThemeService.Apply(Preference);

    [RelayCommand]
    private void Cycle() {
        // The order is Auto to Light to Dark and back to Auto, and any other value also goes to
        // Auto.
        Preference = Preference switch {
            ThemePreference.Auto => ThemePreference.Light,
            ThemePreference.Light => ThemePreference.Dark,
            _ => ThemePreference.Auto
        };
        ThemeService.Apply(Preference);
        _service.Save(Preference);
    }
}
