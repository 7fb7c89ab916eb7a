/*
 * Drives LoginViewModel against the separate StandIn server process. Each test constructor first
 * wipes the client's saved files, and a sign-in runs LoginCommand to completion. The tests then
 * check the LoggedIn event, the session stored through SessionStore, the message shown for a
 * rejected or two-step account, and when the command is allowed to run.
 */
using Avalonia.Headless.XUnit;
using Lorsania.Client.Localization;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Xunit;

namespace Lorsania.Client.Tests;

public class SignInTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with no saved session, cache
    /// or language choice.
    /// </summary>
    public SignInTests() => Ui.ClearClientFiles();

    private static async Task<LoginViewModel> SignIn(string email, string password)
    {
        await StandIn.StartAsync();
        var vm = new LoginViewModel { Email = email, Password = password };
        await vm.LoginCommand.ExecuteAsync(null);
        return vm;
    }

    [AvaloniaFact]
    public async Task Sign_in_saves_the_session_and_raises_LoggedIn()
    {
        var vm = new LoginViewModel { Email = "ana@peritos.test", Password = "ana-2026" };
        Lorsania.Shared.LoginResponse? signedIn = null;
        vm.LoggedIn += r => signedIn = r;
        // The handler is attached before the command runs, so the event raised inside ExecuteAsync
        // is caught.
        await StandIn.StartAsync();
        await vm.LoginCommand.ExecuteAsync(null);

        Assert.Equal("Ana Ruiz", signedIn?.User.FullName);
        Assert.Equal(signedIn!.AccessToken, new SessionStore().TryLoad()?.AccessToken);
        Assert.Null(vm.ErrorMessage);
    }

    [AvaloniaFact]
    public async Task Wrong_password_and_two_step_account_show_their_messages()
    {
        Loc.Instance.SetPreference(LanguagePreference.English);
        Assert.Equal("Incorrect email or password.", (await SignIn("ana@peritos.test", "wrong")).ErrorMessage);
        // The expected text goes through ErrorText.Short on the English string, so the check
        // follows whatever Strings.En holds. English is forced first so the wrong-password text
        // above matches.
        Assert.Equal(ErrorText.Short(Strings.En["Login_TwoFactor"]), (await SignIn("marta@peritos.test", "marta-2026")).ErrorMessage);
        Assert.Null(new SessionStore().TryLoad());
    }

    [AvaloniaFact]
    public void An_empty_field_keeps_sign_in_disabled()
    {
        // A password of a single space counts as empty for CanExecute, and any non-blank character
        // enables the command.
        var vm = new LoginViewModel { Email = "ana@peritos.test", Password = " " };
        Assert.False(vm.LoginCommand.CanExecute(null));
        vm.Password = "x";
        Assert.True(vm.LoginCommand.CanExecute(null));
    }
}
