/*
 * Starts the desktop client: runs the diagnostics cleanup for this process, sends any unhandled
 * exception to the fatal error reporter, then starts Avalonia with the classic desktop lifetime.
 */
using Avalonia;
using Lorsania.Client.Services;

namespace Lorsania.Client;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        RuntimeDiagnosticsCleanup.RunForCurrentProcess();
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            ErrorReporter.ReportFatal("unhandled", (Exception)e.ExceptionObject);
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
