/*
 * Starts the desktop app: it loads the XAML, applies the saved theme, and reports and swallows
 * unhandled UI-thread exceptions. It then opens the main window if a stored session loads, or the
 * login window if not. Logging in and logging out each build the other window and hand it over to
 * replace the current one, so the app can cycle between the two windows.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;
using Lorsania.Client.Services;
using Lorsania.Client.ViewModels;
using Lorsania.Client.Views;

namespace Lorsania.Client;

public class App : Avalonia.Application
{
   public override void Initialize()
   {
      AvaloniaXamlLoader.Load(this);
   }

   public override void OnFrameworkInitializationCompleted()
   {
      // Apply the persisted theme choice before any window is built, so the first frame matches.
      ThemeSwitcherViewModel.Instance.ApplySaved();

      Avalonia.Threading.Dispatcher.UIThread.UnhandledException += (_, e) =>
      {
         ErrorReporter.Report("ui", e.Exception);
         // Marking the exception handled keeps the app running after the report instead of letting
         // it terminate.
         e.Handled = true;
      };

      if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
      {
         var session = new SessionStore().TryLoad();
         // A null result from TryLoad means there is no usable saved session, so the user must log
         // in first.
         desktop.MainWindow = session is null
            ? BuildLoginWindow(desktop)
            : BuildMainWindow(desktop, session);
      }

      base.OnFrameworkInitializationCompleted();
   }

   private static LoginWindow BuildLoginWindow(IClassicDesktopStyleApplicationLifetime desktop)
   {
      var vm = new LoginViewModel();
      var window = new LoginWindow { DataContext = vm };
      // Posting makes the window swap run on the UI thread, whatever thread raises LoggedIn.
      vm.LoggedIn += session => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
      {
         var next = BuildMainWindow(desktop, session);
         // The new window is made main and shown before the old one closes, so a window stays open
         // and the app does not shut down during the swap.
         desktop.MainWindow = next;
         next.Show();
         window.Close();
      });
      return window;
   }

   private static MainWindow BuildMainWindow(IClassicDesktopStyleApplicationLifetime desktop, Shared.LoginResponse session)
   {
      var vm = new MainWindowViewModel(session);
      var window = new MainWindow { DataContext = vm };
      // This mirrors the login swap: on logout a fresh login window replaces this one, in the same
      // order.
      vm.LoggedOut += () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
      {
         var next = BuildLoginWindow(desktop);
         desktop.MainWindow = next;
         next.Show();
         window.Close();
      });
      return window;
   }
}
