using System.Diagnostics;
using System.Runtime.InteropServices;
using Lorsania.Client.Localization;

namespace Lorsania.Client.Services;

/// <summary>
/// Records the whole desktop to a file via a bundled ffmpeg.
///
/// Capture backend per OS:
///   - Windows: gdigrab.
///   - macOS:   avfoundation.
///   - Linux on Wayland: the XDG Desktop Portal ScreenCast session hands back a PipeWire
///     stream, which is fed to ffmpeg through PipeWireCapture.
///   - Linux on X11: x11grab on $DISPLAY.
/// </summary>
public class ScreenRecorderService
{
    private Process? _process;
    private WaylandScreenCastPortal? _waylandPortal;
    private PipeWireCapture? _pipeWire;
    private volatile bool _expectExit;
    private volatile bool _starting;
    private string _captureMethod = "";

    // The last lines ffmpeg wrote to stderr, kept for error reports.
    private readonly Queue<string> _stderrTail = new();
    private readonly object _tailLock = new();
    public string LastOutput { get { lock (_tailLock) return string.Join(" | ", _stderrTail); } }

    /// <summary>Raised (on a background thread) when ffmpeg dies while we think we're recording.</summary>
    public event Action<string>? UnexpectedlyStopped;

    // How long to watch ffmpeg right after launch for a premature exit.
    private const int StartupCheckSeconds = 3;

    public async Task StartAsync(string outputPath)
    {
        var ffmpeg = GetFfmpegPath();
        var (format, input) = await GetCaptureArgsAsync(CancellationToken.None);
        _captureMethod = format == "pipewire" ? "PipeWire (Wayland)" : format;

        // Only the PipeWire path has a separate feeder; if it fails after start, this marks the
        // exit as expected so the Exited handler stays silent, reports once, and closes the input
        // so ffmpeg can finish.
        if (format == "pipewire")
        {
            // If the capture fails to start, the portal session is released as well.
            _pipeWire = new PipeWireCapture();
            _pipeWire.Failed += message =>
            {
                // The flag doubles as a once-only guard: a second Failed, or a failure after
                // StopAsync, is ignored.
                if (_expectExit) return;
                _expectExit = true;
                ErrorReporter.Report("recording", message);
                UnexpectedlyStopped?.Invoke(ErrorText.Short(message));
                _pipeWire?.FinishInput();
            };
            try
            {
                // For the pipewire format the input spec is the node id negotiated by the portal,
                // so it always parses as a uint.
                _process = await _pipeWire.StartAsync(uint.Parse(input), ffmpeg, outputPath);
            }
            catch
            {
                _pipeWire.Dispose();
                _pipeWire = null;
                await ClosePortalQuietlyAsync();
                throw;
            }
        }
        else
        {
            _process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ffmpeg,
                    // -nostats skips ffmpeg's per-frame progress line.
                    Arguments = $"-hide_banner -nostats -f {format} {CaptureInputArgs(format)}-i {input} " +
                                $"{VideoEncoderArgs()} -y \"{outputPath}\"",
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
        }

        // Reset only after the process object exists, so the handlers below see a fresh state for
        // this recording.
        _expectExit = false;
        lock (_tailLock) _stderrTail.Clear();

        _process.EnableRaisingEvents = true;
        _process.ErrorDataReceived += (_, e) =>
        {
            // A null Data marks the end of the stream; blank lines are dropped so they don't push
            // real errors out of the tail.
            if (string.IsNullOrWhiteSpace(e.Data)) return;   // EOF marker at stream end
            lock (_tailLock)
            {
                // Only the last six lines are kept, enough for an error report without growing
                // across a long recording.
                _stderrTail.Enqueue(e.Data.Trim());
                while (_stderrTail.Count > 6) _stderrTail.Dequeue();
            }
        };
        // Exited runs on a background thread, so it relies on the volatile flags rather than on
        // the caller's state.
        _process.Exited += (_, _) =>
        {
            // An exit during the startup window is already reported to the caller by
            // the startup check below — don't double-report it here.
            if (!_expectExit && !_starting)
            {
                ErrorReporter.Report("recording", Loc.T("Rec_Died"), LastOutput);
                UnexpectedlyStopped?.Invoke(Loc.T("Rec_Died"));
            }
        };

        // Watch for an immediate start failure.
        _starting = true;
        _process.Start();
        _process.BeginErrorReadLine();
        // Feeding starts only after ffmpeg is running, so there is a reader for the piped stream.
        _pipeWire?.BeginFeeding();

        // Polls every 100 ms for StartupCheckSeconds; 3 seconds gives 30 checks.
        for (var elapsed = 0; elapsed < StartupCheckSeconds * 10; elapsed++)
        {
            await Task.Delay(100);
            if (_process.HasExited)
            {
                // Marks the exit as expected before cleanup so Exited, if it fires late, stays
                // silent.
                _expectExit = true;
                _starting = false;
                var code = _process.ExitCode;
                var detail = LastOutput;
                _process.Dispose();
                _process = null;
                _pipeWire?.Dispose();
                _pipeWire = null;
                await ClosePortalQuietlyAsync();
                ErrorReporter.Report("recording-start", Loc.T("Rec_StartFailed", code), detail);
                // The Data flag tells callers this failure was already passed to ErrorReporter, so
                // they can avoid reporting it twice.
                throw new InvalidOperationException(Loc.T("Rec_StartFailed", code))
                    { Data = { [ErrorReporter.AlreadyReportedKey] = true } };
            }
        }
        _starting = false;
    }

    /// <summary>
    /// Closes the Wayland portal session, if any, ignoring errors.
    /// </summary>
    private async Task ClosePortalQuietlyAsync()
    {
        if (_waylandPortal is null) return;
        try { await _waylandPortal.CloseAsync(); } catch { /* best effort on a dead path */ }
        _waylandPortal = null;
    }

    public async Task StopAsync()
    {
        // Set first so the exit this method causes isn't reported as a crash.
        _expectExit = true;
        if (_process is { HasExited: false })
        {
            try
            {
                if (_pipeWire is not null)
                {
                    // Closing the input may block, so keep it off the UI thread.
                    await Task.Run(_pipeWire.FinishInput);
                }
                else
                {
                    // 'q' gives ffmpeg a clean shutdown so the file is finalised
                    await _process.StandardInput.WriteAsync("q");
                    await _process.StandardInput.FlushAsync();
                }
                // Waits up to 10 seconds; a timeout or a failed write lands in the catch and the
                // process is killed, which may leave the file unfinalised.
                await _process.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
            }
            catch
            {
                _process.Kill();
            }
        }
        else if (_pipeWire is not null)
        {
            // ffmpeg already exited, but the feeder may still hold its input open.
            await Task.Run(_pipeWire.FinishInput);
        }
        _process?.Dispose();
        _process = null;
        _pipeWire?.Dispose();
        _pipeWire = null;
        // The portal session is released last, after nothing reads from its stream.
        await ClosePortalQuietlyAsync();
    }

    // Describes the ffmpeg binary used for recording (path, version line, SHA-256)
    // together with the capture method.
    private RecorderToolInfo? _toolInfo;

    public async Task<RecorderToolInfo> DescribeToolAsync()
    {
        // Cached per capture method, since the descriptor includes it and a later recording may
        // use a different backend.
        if (_toolInfo is not null && _toolInfo.CaptureMethod == _captureMethod) return _toolInfo;
        // Each field stays "?" when its step fails, so a partial description is still returned.
        var path = "?"; var version = "?"; var sha = "?";
        try
        {
            path = GetFfmpegPath();
            // Hash the binary that will actually run (resolved from AppContext.BaseDirectory).
            await using (var s = File.OpenRead(path))
                sha = Convert.ToHexString(await System.Security.Cryptography.SHA256.HashDataAsync(s)).ToLowerInvariant();
            // Only the first output line is read; it holds the version string.
            using var proc = Process.Start(new ProcessStartInfo(path, "-hide_banner -version")
                { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true })!;
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var first = await proc.StandardOutput.ReadLineAsync(cts.Token);
            version = first?.Trim() ?? "?";
            // The process is killed if it outlives the 10-second budget shared with the read.
            try { await proc.WaitForExitAsync(cts.Token); } catch { if (!proc.HasExited) proc.Kill(); }
        }
        catch { /* descriptor stays "?" — recording still proceeds */ }
        return _toolInfo = new RecorderToolInfo(path, version, sha, _captureMethod);
    }

    public bool IsRunning => _process is { HasExited: false };

    // ── Platform selection ────────────────────────────────────────────────────

    /// <summary>
    /// ffmpeg encoder arguments per OS.
    /// </summary>
    private static string VideoEncoderArgs()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "-c:v h264_mf -pix_fmt yuv420p -rate_control quality -quality 80";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "-vf fps=30,scale=w='min(3840,iw)':h=-2,format=yuv420p -c:v h264_videotoolbox";
        return "-c:v libx264 -preset ultrafast -pix_fmt yuv420p";
    }

    /// <summary>
    /// avfoundation needs an explicit input frame rate; the trailing space keeps the argument
    /// string well formed.
    /// </summary>
    private static string CaptureInputArgs(string format) =>
        format == "avfoundation" ? "-framerate 30 " : "";

    /// <summary>
    /// The bundled ffmpeg sits in the bin folder under the application directory.
    /// </summary>
    private static string GetFfmpegPath()
    {
        var binDir = Path.Combine(AppContext.BaseDirectory, "bin");
        var filename = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "ffmpeg-win.exe"
                     : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "ffmpeg-mac"
                     : "ffmpeg-linux";
        var path = Path.Combine(binDir, filename);
        // Fails before any capture session is opened, so nothing needs releasing.
        if (!File.Exists(path)) throw new FileNotFoundException(Loc.T("Rec_FfmpegMissing", path), path);
        return path;
    }

    /// <summary>Returns (ffmpeg input format, input spec).</summary>
    private async Task<(string format, string input)> GetCaptureArgsAsync(CancellationToken ct)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return ("gdigrab", "desktop");

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Read the screen's device index off ffmpeg's own device list, falling back to 1.
            var index = await AvFoundationDevices.FindScreenIndexAsync(GetFfmpegPath(), ct) ?? 1;
            // The trailing colon selects video only, with no audio device.
            return ("avfoundation", $"{index}:");
        }

        // Linux on Wayland: negotiate a PipeWire stream through XDG Desktop Portal
        // (org.freedesktop.portal.ScreenCast) and hand over its node id.
        if (Environment.GetEnvironmentVariable("XDG_SESSION_TYPE") == "wayland")
        {
            // Stored on the instance so the session can be closed on stop or on a failed start,
            // including a failed or declined negotiation.
            _waylandPortal = new WaylandScreenCastPortal();
            try
            {
                var node = await _waylandPortal.NegotiateAsync(ct);
                return ("pipewire", node.ToString());
            }
            catch
            {
                await ClosePortalQuietlyAsync();
                throw;
            }
        }

        // Falls back to the first screen of the local display when DISPLAY is unset.
        var display = Environment.GetEnvironmentVariable("DISPLAY") ?? ":0.0";
        return ("x11grab", display);
    }
}
