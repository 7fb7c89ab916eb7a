/*
 * Records the screen through ScreenRecorderService on a running Wayland desktop and checks the
 * result end to end. It reads the desktop's environment from a file of NAME='value' pairs and
 * copies three of them into the process before recording. While recording, it keeps switching sway
 * workspaces in the background so frames keep arriving. It then inspects the PipeWire node with
 * pw-dump, stops the recording, and probes the saved MP4 with ffprobe.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Lorsania.Client.Services;
using Xunit;

namespace Lorsania.Client.Tests;

/// <summary>
/// Recording on the Wayland desktop stand-in of stubs/wayland, which tests/run.sh starts: the
/// portal's ScreenCast stream is read through PipeWire and encoded by ffmpeg.
/// </summary>
public class WaylandRecordingTests
{
    [Fact]
    public async Task Recording_on_Wayland_goes_through_the_portal_and_PipeWire()
    {
        // tests/run.sh exports XDG_RUNTIME_DIR itself, since libpipewire reads the native environment.
        var envFile = Environment.GetEnvironmentVariable("LORSANIA_WAYLAND_ENV") ?? "/tmp/lorsania-wayland/env";
        // Each match captures a name and a value with optional single quotes, so A='b' yields A
        // mapped to b. A value ends at the first quote, space or newline.
        var desktop = Regex.Matches(File.ReadAllText(envFile), @"(\w+)='?([^' \n]*)'?")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        // Indexing throws KeyNotFoundException if the file lacks any of these three names.
        foreach (var name in new[] { "DBUS_SESSION_BUS_ADDRESS", "SWAYSOCK", "XDG_SESSION_TYPE" })
            Environment.SetEnvironmentVariable(name, desktop[name]);
        var video = Path.Combine(Directory.CreateTempSubdirectory("lorsania-wayland-").FullName, "sesion.mp4");
        var recorder = new ScreenRecorderService();
        using var changing = new CancellationTokenSource();
        try
        {
            await recorder.StartAsync(video);
            // The portal sends frames only when the screen changes.
            var workspaces = Task.Run(async () =>
            {
                for (var i = 0; !changing.IsCancellationRequested; i++)
                {
                    // i % 2 + 1 alternates between workspaces 1 and 2, roughly every 150 ms plus
                    // the time swaymsg takes, until cancelled.
                    using var swaymsg = Process.Start("swaymsg", $"workspace {i % 2 + 1}")!;
                    await swaymsg.WaitForExitAsync();
                    await Task.Delay(150);
                }
            });
            // Lets recording run for three seconds before the stream is inspected.
            await Task.Delay(3000);
            // The stream's format offer holds each of its choices: the frame rate defaults to 30/1.
            using var pwDump = Process.Start(new ProcessStartInfo("pw-dump") { RedirectStandardOutput = true })!;
            // Single needs exactly one node whose media.name is lorsania-screen, so finding none
            // or two fails the test.
            var stream = JsonDocument.Parse(await pwDump.StandardOutput.ReadToEndAsync()).RootElement.EnumerateArray()
                .Single(o => o.GetProperty("type").GetString() == "PipeWire:Interface:Node"
                    && o.GetProperty("info").GetProperty("props").TryGetProperty("media.name", out var name) && name.GetString() == "lorsania-screen");
            var offer = stream.GetProperty("info").GetProperty("params").GetProperty("EnumFormat")[0];
            Assert.Equal(30, offer.GetProperty("framerate").GetProperty("default").GetProperty("num").GetInt32());
            changing.Cancel();
            await workspaces;
            // The workspace loop is cancelled and awaited first, so it has ended before StopAsync.
            await recorder.StopAsync();
            Assert.Equal("PipeWire (Wayland)", (await recorder.DescribeToolAsync()).CaptureMethod);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests in the process no longer see a
            // Wayland session type. The bus and sway variables stay set.
            Environment.SetEnvironmentVariable("XDG_SESSION_TYPE", null);
        }

        using var ffprobe = Process.Start(new ProcessStartInfo("ffprobe",
            $"-v error -select_streams v:0 -count_frames -show_entries stream=width,height,nb_read_frames -of csv=p=0 \"{video}\"")
            { RedirectStandardOutput = true })!;
        // ffprobe prints one CSV row of width,height,frames, for example 1280,720,90. At least 30
        // frames are required, which is one second at the default rate.
        var probe = (await ffprobe.StandardOutput.ReadToEndAsync()).Trim().Split(',');
        Assert.Equal(["1280", "720"], probe[..2]);
        Assert.True(int.Parse(probe[2]) >= 30, $"{probe[2]} frames");
    }
}
