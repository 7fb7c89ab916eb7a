/*
 * Sets up the shared harness for the client tests: Avalonia runs headless with the client's App,
 * and tests run one at a time. A module initializer writes settings.json and an ffmpeg link before
 * any test can read them. StandIn launches the Lorsania.StandIns server on a free loopback port
 * with its own temp data folder, and Records reads the JSON it writes there. Ui wipes the client's
 * files, waits on conditions while pumping the UI dispatcher, and swaps PATH to control xdg-open,
 * while Picker answers storage-picker calls with fixed paths.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lorsania.Client.Services;
using Lorsania.Shared;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Lorsania.Client.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorsania.Client.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>The stand-in evidence API and TSA of stubs/, run as its own process.</summary>
internal static class StandIn
{
    /// <summary>
    /// Fixed once per test run when the class is first touched. Url reads it, so settings.json and
    /// every StartAsync use the same port.
    /// </summary>
    public static readonly int Port = FreePort();
    public static readonly string DataPath = Directory.CreateTempSubdirectory("lorsania-standin-").FullName;
    public static string Url => $"http://127.0.0.1:{Port}";
    public static readonly List<string> Log = new();
    private static Process? _process;

    /// <summary>
    /// Runs before any test touches ApiConfig, which reads settings.json once: points the client at
    /// the stand-in and puts Debian's ffmpeg where the client looks for its bundled one.
    /// </summary>
    [ModuleInitializer]
    internal static void PointClientAtStandIn()
    {
        var app = AppContext.BaseDirectory;
        File.WriteAllText(Path.Combine(app, "settings.json"), $$"""{ "ApiBaseUrl": "{{Url}}", "TsaUrl": "{{Url}}/tsr" }""");
        var ffmpeg = Path.Combine(app, "bin", "ffmpeg-linux");
        Directory.CreateDirectory(Path.GetDirectoryName(ffmpeg)!);
        // The link is made only when nothing exists at that path, so a file or link from an
        // earlier run is left as it is.
        if (!File.Exists(ffmpeg)) File.CreateSymbolicLink(ffmpeg, "/usr/bin/ffmpeg");
        // The server runs outside the test host, so it is killed when the test process exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Stop();
    }

    public static async Task StartAsync()
    {
        // Returns early while a started server is still alive, so every test shares one process
        // and its DataPath.
        if (_process is { HasExited: false }) return;
        // bin/<Configuration>/net10.0 of the tests maps onto the stand-in's own output folder.
        var app = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        // Five Parent hops climb from root/tests/Lorsania.Client.Tests/bin/Debug/net10.0 to root.
        // The last two folder names, here Debug and net10.0, are reused so the server DLL matches
        // the tests' configuration and framework.
        var root = app.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var dll = Path.Combine(root, "stubs", "Lorsania.StandIns", "bin", app.Parent.Name, app.Name, "Lorsania.StandIns.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --data \"{DataPath}\"")
            { RedirectStandardOutput = true, UseShellExecute = false })!;
        // Output lines arrive on another thread, so Log is locked while each line is appended.
        _process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
        _process.BeginOutputReadLine();
        using var http = new HttpClient();
        // Polls up to 200 times, 100 ms apart, for about 20 seconds plus request time. Only a
        // connection failure throws, so any HTTP response counts as started, even an error status.
        for (var i = 0; i < 200; i++)
        {
            try { await http.GetAsync(Url + "/api/v1/cases"); return; }
            catch (HttpRequestException) { await Task.Delay(100); }
        }
        throw new InvalidOperationException("The stand-in did not start.");
    }

    public static void Stop()
    {
        if (_process is { HasExited: false })
        {
            // WaitForExit after Kill makes sure the process is gone before StartAsync can launch
            // another.
            _process.Kill();
            _process.WaitForExit();
        }
        // Clearing the handle lets the next StartAsync launch a fresh process.
        _process = null;
    }

    /// <summary>The JSON records the stand-in keeps in one of its data folders.</summary>
    public static List<JsonElement> Records(string folder) =>
        Directory.GetFiles(Path.Combine(DataPath, folder), "*.json")
            .Select(p => JsonDocument.Parse(File.ReadAllText(p)).RootElement).ToList();

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

internal static class Accounts
{
    public static readonly Guid AnaId = Guid.Parse("a1000000-0000-4000-8000-000000000001");
    public static readonly Guid SafelayerCaseId = Guid.Parse("c0000000-0000-4000-8000-000000000003");

    public static Task<LoginResponse> SignInAnaAsync() => new AuthService().LoginAsync("ana@peritos.test", "ana-2026");
}

internal static class Ui
{
    /// <summary>The files the client keeps next to its executable, removed so each test starts clean.</summary>
    public static void ClearClientFiles()
    {
        // File.Delete raises no error for an absent file, so a first run without these files
        // passes through.
        foreach (var name in new[] { "session.json", "cases_cache.json", "pending_sessions.json", "pending_errors.json", "language.json", "theme.json" })
            File.Delete(Path.Combine(AppContext.BaseDirectory, name));
    }

    public static async Task WaitUntil(Func<bool> condition, int seconds = 30)
    {
        // The condition is tested first and then queued UI jobs are pumped, because dispatcher
        // work does not run on its own on the headless platform. Each check waits 50 ms, and the
        // method throws TimeoutException once the deadline passes, by default after 30 seconds.
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Condition not met in time.");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// A stand-in xdg-open first on PATH that records what it is asked to open; with
    /// <paramref name="present"/> false, PATH holds no handler at all. Dispose restores PATH.
    /// </summary>
    public static SystemHandler InstallSystemHandler(bool present = true) => new(present);

    public sealed class SystemHandler : IDisposable
    {
        /// <summary>
        /// PATH as it stood before construction, which Dispose puts back.
        /// </summary>
        private readonly string? _path = Environment.GetEnvironmentVariable("PATH");
        private readonly string _folder = Directory.CreateTempSubdirectory("lorsania-handler-").FullName;
        public string OpenedFile => Path.Combine(_folder, "opened");

        public SystemHandler(bool present)
        {
            if (present)
            {
                var script = Path.Combine(_folder, "xdg-open");
                // The script appends its first argument as a line to OpenedFile, so several opens
                // leave several lines.
                File.WriteAllText(script, $"#!/bin/sh\necho \"$1\" >> '{OpenedFile}'\n");
                // Owner read, write and execute bits, so the shell can run the script.
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            // With present false, PATH holds only the empty temp folder and no xdg-open can be
            // found. Otherwise this folder is searched before the old PATH.
            Environment.SetEnvironmentVariable("PATH", present ? _folder + ":" + _path : _folder);
        }

        public void Dispose() => Environment.SetEnvironmentVariable("PATH", _path);
    }
}

/// <summary>Answers the view model's file and folder pickers with the paths a user would pick.</summary>
public class Picker : DispatchProxy
{
    private string? _file;
    private string? _folder;
    private string? _path;

    public static IStorageProvider Choosing(string? file = null, string? folder = null)
    {
        // DispatchProxy.Create returns an IStorageProvider whose every call lands in Invoke. The
        // cast reaches the proxy's own fields.
        var provider = Create<IStorageProvider, Picker>();
        var picker = (Picker)(object)provider;
        picker._file = file;
        picker._folder = folder;
        return provider;
    }

    /// <summary>
    /// Only the two picker calls and the Path getter are answered. A null choice yields an empty
    /// list, the same result as a dialog closed without a pick. Any other member throws
    /// NotSupportedException naming that member.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(_file is null ? [] : [Item<IStorageFile>(_file)]),
        "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>(_folder is null ? [] : [Item<IStorageFolder>(_folder)]),
        "get_Path" => new Uri(_path!),
        _ => throw new NotSupportedException(method.Name)
    };

    private static T Item<T>(string path) where T : class
    {
        // Files and folders are proxies of this same class that hold only the path their Path
        // getter turns into a Uri.
        var item = Create<T, Picker>();
        ((Picker)(object)item)._path = path;
        return item;
    }
}
