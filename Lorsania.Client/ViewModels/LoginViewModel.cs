using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;
using Lorsania.Shared;

namespace Lorsania.Client.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly AuthService _auth = new();
    private readonly SessionStore _session = new();

    /// <summary>Fires on a successful login so the shell can move to the main view.</summary>
    public event Action<LoginResponse>? LoggedIn;

    /// <summary>Language switcher shown in the login card's corner.</summary>
    public LanguageSwitcherViewModel Language => LanguageSwitcherViewModel.Instance;

    /// <summary>Theme switcher shown in the same corner, next to the language one.</summary>
    public ThemeSwitcherViewModel Theme => ThemeSwitcherViewModel.Instance;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _password = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>“Sign up” opens a contact form; which one depends on the interface language.</summary>
    private static string RequestAccessUrl =>
        Loc.Instance.Language == "es"
            ? "https://lorsania.example/es/contacto/"
            : "https://lorsania.example/en/contact/";

    /// <summary>Hands the URL to the system, which opens it in the browser.</summary>
    [RelayCommand]
    private void RequestAccess()
    {
        // If no browser or handler is registered, Process.Start throws, and the message is shown
        // on the form instead of crashing.
        try
        {
            Process.Start(new ProcessStartInfo(RequestAccessUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ErrorMessage = ErrorText.Short(ex.Message);
        }
    }

    /// <summary>
    /// This only gates the command; IsBusy isn't linked to LoginCommand by
    /// NotifyCanExecuteChangedFor, so while it is true a second login is stopped only when Email or
    /// Password changes and the state is rechecked.
    /// </summary>
    private bool CanLogin => !IsBusy && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password);

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task Login()
    {
        IsBusy = true;
        // Clear the old error first so a retry doesn't keep showing a message from an earlier
        // failure.
        ErrorMessage = null;
        try
        {
            // Only the e-mail is trimmed; the password goes as typed, since spaces in it may
            // matter.
            var response = await _auth.LoginAsync(Email.Trim(), Password);
            // The session is saved before LoggedIn fires, so the shell can read it when it
            // switches views.
            _session.Save(response);
            LoggedIn?.Invoke(response);
        }
        catch (Exception ex)
        {
            ErrorMessage = ErrorText.Short(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
