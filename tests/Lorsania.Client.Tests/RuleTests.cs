/*
 * Calls each helper with small fixed inputs and compares against values built in the test itself,
 * such as a SHA-256 over a concatenated string or a hand-made set of pipe files; only the report
 * test needs the Avalonia headless runner.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Headless.XUnit;
using Lorsania.Client.Localization;
using Lorsania.Client.Models;
using Lorsania.Client.Services;
using Lorsania.Shared;
using Xunit;

namespace Lorsania.Client.Tests;

/// <summary>The rules the jobs rest on: chain links, short texts, offline detection, the report, cleanup.</summary>
public class RuleTests
{
    [Fact]
    public void Chain_link_hashes_previous_then_artifact_hash()
    {
        // A link is the lowercase hex SHA-256 of the UTF-8 bytes of previous hash then artifact
        // hash, so ComputeNext("prev", "abc") hashes "prevabc"; swapped arguments give another
        // value.
        var expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("prev" + "abc"))).ToLowerInvariant();
        Assert.Equal(expected, LocalChainHashService.ComputeNext("prev", "abc"));
        Assert.NotEqual(expected, LocalChainHashService.ComputeNext("abc", "prev"));
    }

    [Fact]
    public void Short_error_text_keeps_the_first_line_and_caps_its_length()
    {
        Assert.Equal("first", ErrorText.Short("first\nsecond | third"));
        // A leading line break does not leave an empty result; the text after it is kept.
        Assert.Equal("only line", ErrorText.Short("\nonly line"));
        var shortened = ErrorText.Short(new string('x', 300));
        // 300 characters are cut to MaxLength, the last of them an ellipsis.
        Assert.Equal(ErrorText.MaxLength, shortened.Length);
        Assert.EndsWith("…", shortened);
        // ShortArgs shortens string arguments and passes others, such as 3, through unchanged.
        Assert.Equal(new object[] { 3, "a" }, ErrorText.ShortArgs([3, "a\nb"]));
    }

    [Fact]
    public void Only_a_request_that_got_no_answer_counts_as_offline()
    {
        Assert.True(ConnectivityFailureClassifier.IsConnectivityFailure(new HttpRequestException("refused")));
        Assert.True(ConnectivityFailureClassifier.IsConnectivityFailure(new TaskCanceledException()));
        // An HttpRequestException carrying a status code means the server answered, so it does not
        // count as offline.
        Assert.False(ConnectivityFailureClassifier.IsConnectivityFailure(
            new HttpRequestException("conflict", null, HttpStatusCode.Conflict)));
    }

    [Fact]
    public void Translation_falls_back_to_the_key_and_to_the_raw_text_on_bad_placeholders()
    {
        Assert.Equal("No_Such_Key", Loc.T("No_Such_Key"));
        // St_SyncFailed takes two arguments; given one, T returns the template itself rather than
        // throwing.
        Assert.Equal(Loc.Instance["St_SyncFailed"], Loc.T("St_SyncFailed", "only one argument"));
    }

    [AvaloniaFact]
    public void Report_escapes_markup_orders_artifacts_and_marks_deferred_stamps()
    {
        var @case = new CaseSummary(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "<b>Caso</b>", null, DateTime.UtcNow,
            null, null, null, null, null, null, DateTime.UtcNow, null, null, Guid.NewGuid(), null);
        ArtifactEntry Entry(int index, string fingerprint) => new(index, $"file{index}.txt", "", "hash", DateTime.UtcNow,
            fingerprint, "", "https://tsa.test/tsr", [], null);

        var html = PrintableReportService.BuildHtml(@case, Guid.NewGuid(), "Ana", DateTime.UtcNow, null, false,
            [Entry(2, "fp"), Entry(1, "")]);

        Assert.Contains("&lt;b&gt;Caso&lt;/b&gt;", html);
        Assert.DoesNotContain("<b>Caso", html);
        // The report lists entries by index, not in the order given.
        Assert.True(html.IndexOf("file1.txt", StringComparison.Ordinal) < html.IndexOf("file2.txt", StringComparison.Ordinal));
        Assert.Single(html.Split(Loc.T("Rep_Deferred")).Skip(1));
        Assert.Contains("https://tsa.test/tsr", html);
    }

    [Fact]
    public void Diagnostics_cleanup_removes_only_this_process_empty_recent_pipes()
    {
        var temp = Directory.CreateTempSubdirectory("lorsania-diag-").FullName;
        var start = DateTime.UtcNow;
        string Touch(string name, string content = "")
        {
            var path = Path.Combine(temp, name);
            File.WriteAllText(path, content);
            return path;
        }
        var own = Touch("clr-debug-pipe-42-7-in");
        var socket = Touch("dotnet-diagnostic-42-7-socket");
        var other = Touch("clr-debug-pipe-43-7-in");
        var withContent = Touch("clr-debug-pipe-42-8-out", "data");
        var old = Touch("clr-debug-pipe-42-9-in");
        // Files: own pipe and socket (pid 42), another pid, one with content, and one created an
        // hour before start; only the first two qualify, so Run returns 2.
        File.SetCreationTimeUtc(old, start.AddHours(-1));

        Assert.Equal(2, RuntimeDiagnosticsCleanup.Run(temp, 42, start));
        Assert.False(File.Exists(own) || File.Exists(socket));
        Assert.True(File.Exists(other) && File.Exists(withContent));
    }
}
