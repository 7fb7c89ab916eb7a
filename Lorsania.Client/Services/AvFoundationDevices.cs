using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lorsania.Client.Services;

public static class AvFoundationDevices {
    /// <summary>
    /// Matches lines ending in "[n] name"; group 1 is the index, group 2 the device name.
    /// </summary>
    private static readonly Regex DeviceLine =
        new(@"\[(\d+)\]\s+(\S.*)$", RegexOptions.Compiled);

    /// <summary>
    /// Parses ffmpeg's avfoundation device listing (`ffmpeg -f avfoundation -list_devices true -i ""`,
    /// printed to stderr) and returns the video device index of "Capture screen 0",
    /// else of the first capture screen, or <see langword="null"/> if there is none.
    /// </summary>
    public static int? FindScreenIndex(string listOutput) {
        var inVideoSection = false;
        int? fallback = null;

        // Splits on '\n' and trims '\r' so both LF and CRLF output parse.
        foreach (var rawLine in listOutput.Split('\n')) {
            var line = rawLine.TrimEnd('\r');

            // Section headers switch state; device lines count only between the video and audio
            // headers, since audio devices reuse the same indices.
            if (line.Contains("video devices", StringComparison.OrdinalIgnoreCase)) {
                inVideoSection = true;
                continue;
            }
            if (line.Contains("audio devices", StringComparison.OrdinalIgnoreCase)) {
                inVideoSection = false;
                continue;
            }
            if (!inVideoSection)
                continue;

            var match = DeviceLine.Match(line);
            if (!match.Success)
                continue;

            var name = match.Groups[2].Value.Trim();
            if (!name.StartsWith("Capture screen", StringComparison.OrdinalIgnoreCase))
                continue;

            // Cannot fail: the regex group is digits only, though a very long run would overflow
            // int.
            var index = int.Parse(match.Groups[1].Value);

            // Prefer "Capture screen 0"; otherwise fall back to the first capture screen.
            if (name.EndsWith(" 0", StringComparison.Ordinal))
                return index;

            // Keeps the earliest capture screen seen, not the last.
            fallback ??= index;
        }

        return fallback;
    }

    /// <inheritdoc cref="FindScreenIndex"/>
    public static async Task<int?> FindScreenIndexAsync(string ffmpegPath, CancellationToken ct) {
        try {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo {
                FileName = ffmpegPath,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList passes the empty "-i" value as its own argument, which a joined
            // argument string would lose.
            foreach (var arg in new[] { "-hide_banner", "-f", "avfoundation", "-list_devices", "true", "-i", "" })
                process.StartInfo.ArgumentList.Add(arg);

            process.Start();

            // ffmpeg always exits non-zero here (there is no output file); the devices
            // are printed to stderr. Drain stdout too to avoid a deadlock on large output.
            var stderrTask = process.StandardError.ReadToEndAsync(ct);
            // Read concurrently with stderr so neither pipe fills and blocks ffmpeg.
            _ = process.StandardOutput.ReadToEndAsync(ct);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Caps the wait at 10 seconds; a timeout or cancellation lands in the catch and yields
            // null.
            timeout.CancelAfter(TimeSpan.FromSeconds(10));
            await process.WaitForExitAsync(timeout.Token);

            return FindScreenIndex(await stderrTask);
        } catch {
            // Any failure, including a missing ffmpeg, means no screen found.
            return null;
        }
    }
}
