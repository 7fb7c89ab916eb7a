/*
 * Checks the client's start-up and shell in a headless Avalonia session: which window App opens
 * from the saved session, the swap between login and main window on sign-in and sign-out, and that
 * language and theme choices re-render and persist. The language and theme view models are shared
 * singletons whose state outlives a test, so tests first put them in a known state.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Lorsania.Client.Views;
using Lorsania.Shared;
using Xunit;

namespace Lorsania.Client.Tests;

/// <summary>Start, sign-in window, language, theme and sign-out, through App as Program starts it.</summary>
public class AppTests
{
    public AppTests() => Ui.ClearClientFiles();

    private static ClassicDesktopStyleApplicationLifetime Start()
    {
        // The headless session's own App has no desktop lifetime and can't be given one, so a
        // second App picks the first window for one, as it does under Program.
        var lifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // OnExplicitShutdown keeps the lifetime alive when a window closes, so replacing the login
        // window with the main one, and back, does not end it.
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        return lifetime;
    }

    /// <summary>
    /// Saves a session for the AnaId test account that expires at the given time.
    /// </summary>
    private static void SaveSession(DateTime expiresUtc) => new SessionStore().Save(new LoginResponse("token", expiresUtc,
        new UserSummary(Accounts.AnaId, Guid.NewGuid(), "Ana Ruiz", "ana@peritos.test", UserRole.Technician, null, null,
            DateTime.UtcNow, DateTime.UtcNow, "Seed", "Seed")));

    [AvaloniaFact]
    public void Start_opens_login_without_a_valid_session_and_main_window_with_one()
    {
        Assert.IsType<LoginWindow>(Start().MainWindow);

        SaveSession(DateTime.UtcNow.AddSeconds(30));
        // Thirty seconds of validity left still gives the login window, so a session about to
        // expire counts as none; one hour left opens the main window.
        Assert.IsType<LoginWindow>(Start().MainWindow);

        SaveSession(DateTime.UtcNow.AddHours(1));
        var main = Start().MainWindow;
        Assert.IsType<MainWindow>(main);
        // The user line is the saved full name followed by the e-mail in angle brackets.
        Assert.Equal("Ana Ruiz <ana@peritos.test>", ((MainWindowViewModel)main!.DataContext!).UserDisplay);
    }

    [AvaloniaFact]
    public async Task Sign_in_swaps_to_the_main_window_and_sign_out_returns_to_login()
    {
        await StandIn.StartAsync();
        var lifetime = Start();
        var login = (LoginViewModel)lifetime.MainWindow!.DataContext!;
        login.Email = "ana@peritos.test";
        login.Password = "ana-2026";
        await login.LoginCommand.ExecuteAsync(null);

        // The window swap is waited for rather than asserted at once, since it may come after the
        // command completes.
        await Ui.WaitUntil(() => lifetime.MainWindow is MainWindow);
        Assert.NotNull(new SessionStore().TryLoad());

        ((MainWindowViewModel)lifetime.MainWindow.DataContext!).LogoutCommand.Execute(null);
        await Ui.WaitUntil(() => lifetime.MainWindow is LoginWindow);
        // Sign-out both returns to the login window and removes the saved session.
        Assert.Null(new SessionStore().TryLoad());
    }

    [AvaloniaFact]
    public async Task Language_switch_re_renders_texts_and_is_kept_in_language_json()
    {
        // The login window exists before the switch to Spanish, so a matching title shows it
        // re-renders on a language change rather than being built in the new language.
        var window = new LoginWindow { DataContext = new LoginViewModel() };
        LanguageSwitcherViewModel.Instance.SetSpanishCommand.Execute(null);
        var main = await SessionTests.SignedInAsync();
        Assert.Equal(Strings.Es["Login_Title"], window.Title);
        Assert.Equal(Strings.Es["St_Idle"], main.StatusText);

        LanguageSwitcherViewModel.Instance.SetEnglishCommand.Execute(null);

        Assert.Equal(Strings.En["Login_Title"], window.Title);
        // The login title is checked at once, while the main view model's status text is waited
        // for.
        await Ui.WaitUntil(() => main.StatusText == Strings.En["St_Idle"]);
        Assert.Equal("EN", LanguageSwitcherViewModel.Instance.Code);
        Assert.StartsWith("✓", LanguageSwitcherViewModel.Instance.EnglishLabel);
        // The choice persists as Preference in language.json beside the test binaries.
        var saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "language.json")));
        Assert.Equal("English", saved.RootElement.GetProperty("Preference").GetString());
    }

    [AvaloniaFact]
    public void Theme_button_cycles_auto_light_dark_applies_and_saves_each()
    {
        // The shared theme state is first cycled back to Auto, so the three presses below always
        // go Auto, Light, Dark and back to Auto.
        var theme = ThemeSwitcherViewModel.Instance;
        while (theme.Preference != ThemePreference.Auto) theme.CycleCommand.Execute(null);

        theme.CycleCommand.Execute(null);
        Assert.Equal(ThemeVariant.Light, Application.Current!.RequestedThemeVariant);
        // Each press is saved, as a new ThemeService reads it back.
        Assert.Equal(ThemePreference.Light, new ThemeService().Load());

        theme.CycleCommand.Execute(null);
        Assert.Equal(ThemeVariant.Dark, Application.Current.RequestedThemeVariant);
        Assert.Equal(ThemePreference.Dark, new ThemeService().Load());

        theme.CycleCommand.Execute(null);
        // Auto maps to Avalonia's Default variant, which follows the system theme.
        Assert.Equal(ThemeVariant.Default, Application.Current.RequestedThemeVariant);
        Assert.Equal(ThemePreference.Auto, new ThemeService().Load());
    }

    [AvaloniaFact]
    public async Task Request_access_hands_the_language_contact_url_to_the_system_handler()
    {
        // The contact address depends on the language, so Spanish is set first.
        Loc.Instance.SetPreference(LanguagePreference.Spanish);
        var vm = new LoginViewModel();
        using (var handler = Ui.InstallSystemHandler())
        {
            vm.RequestAccessCommand.Execute(null);
            await Ui.WaitUntil(() => File.Exists(handler.OpenedFile));
            Assert.Equal("https://lorsania.example/es/contacto/", File.ReadAllText(handler.OpenedFile).Trim());
        }

        using (Ui.InstallSystemHandler(present: false))
        {
            vm.RequestAccessCommand.Execute(null);
        }
        // Without a system handler the command records an error message on the view model instead
        // of failing the test.
        Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));
    }
}
