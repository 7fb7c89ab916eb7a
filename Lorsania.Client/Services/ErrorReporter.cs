using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

/// <summary>
/// Reports error events from the client to the API.
///
/// Safety: a report failure NEVER propagates to the app (everything is inside
/// try/catch) and never produces another report.
/// Offline: failed POSTs are queued in pending_errors.json and
/// submitted after the next successful report.
/// </summary>
internal static class ErrorReporter {
    /// <summary>
    /// Oldest queued reports are dropped past this count.
    /// </summary>
    private const int MaxPending = 50;

    private static string QueuePath =>
        Path.Combine(AppContext.BaseDirectory, "pending_errors.json");

    /// <summary>
    /// Short timeout so a background report cannot linger.
    /// </summary>
    private static HttpClient CreateClient() => new() {
        BaseAddress = new Uri(ApiConfig.BaseUrl),
        Timeout = TimeSpan.FromSeconds(8),
        DefaultRequestHeaders = { { "X-Lorsania-Source", "client" } }
    };

    private static readonly HttpClient Http = CreateClient();
    private static readonly object Gate = new();
    private static string? _token;
    private static Guid? _caseId;
    private static Guid? _sessionId;

    /// <summary>Marks exceptions that another layer already reported, so a later
    /// catch-all does not duplicate the event. Use Exception.Data.</summary>
    public const string AlreadyReportedKey = "lorsania.reported";

    public static void SetToken(string? token) {
        lock (Gate) _token = token;
    }

    /// <summary>Attaches the active case/session to reports.</summary>
    public static void SetContext(Guid? caseId = null, Guid? sessionId = null) {
        lock (Gate) {
            _caseId = caseId;
            _sessionId = sessionId;
        }
    }

    /// <summary>Fire-and-forget report. Safe to call from anywhere.</summary>
    public static void Report(string operation, Exception ex, string? detail = null, bool fatal = false) {
        // Connectivity failures are not client bugs: reporting every network
        // hiccup only adds noise.
        if (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
            return;
        // A more specific layer already reported this exception; do not duplicate it.
        if (ex.Data.Contains(AlreadyReportedKey))
            return;
        // The caller's detail is kept ahead of the full exception text, which holds the stack
        // trace.
        Send(operation, ex.Message, string.IsNullOrEmpty(detail) ? ex.ToString() : detail + Environment.NewLine + ex, fatal);
    }

    /// <summary>Fire-and-forget report from a message (no exception object).</summary>
    public static void Report(string operation, string message, string? detail = null) {
        Send(operation, message, detail, false);
    }

    /// <summary>Blocking variant for fatal paths, with a hard 4s ceiling so a dead
    /// network cannot hang process exit.</summary>
    public static void ReportFatal(string operation, Exception ex) {
        var task = SendAsync(operation, ex.Message, ex.ToString(), fatal: true);
        // Waits at most 4 seconds; if it expires the send keeps running unobserved.
        try { task.Wait(TimeSpan.FromSeconds(4)); } catch { /* ignore */ }
    }

    private static void Send(string operation, string message, string? detail, bool fatal) {
        _ = Task.Run(() => SendAsync(operation, message, detail, fatal));
    }

    private static async Task SendAsync(string operation, string message, string? detail, bool fatal) {
        try {
            string? token;
            Guid? caseId, sessionId;
            // Snapshot under the lock so token and context stay consistent for this report.
            lock (Gate) { token = _token; caseId = _caseId; sessionId = _sessionId; }

            var report = new ClientErrorReport(
                "Client",
                message,
                fatal ? "fatal" : "error",
                operation,
                detail,
                PlatformName(),
                RuntimeInformation.OSDescription,
                AppVersion(),
                DateTime.UtcNow,
                caseId,
                sessionId);

            // A success shows the API is reachable, so the backlog is flushed then.
            if (await PostAsync(report, token)) {
                await FlushPendingAsync(token);
            } else {
                Enqueue(report);
            }
        } catch {
            // Never propagate: a reporting failure must not affect the client.
        }
    }

    public static async Task FlushPendingAsync(string? token = null) {
        try {
            List<ClientErrorReport> pending;
            // Reading and rewriting are locked separately, so reports may be queued while the flush
            // is posting; the Save below rereads the queue and keeps them.
            lock (Gate) { pending = Load(); }
            if (pending.Count == 0) return;

            if (token is null) { lock (Gate) { token = _token; } }

            var failed = new List<ClientErrorReport>();
            foreach (var report in pending) {
                if (!await PostAsync(report, token)) failed.Add(report);
            }
            // Of the reports read, only those that failed again are kept; an empty list deletes the
            // file.
            lock (Gate) { Save(Load().Where(r => !pending.Contains(r) || failed.Contains(r)).ToList()); }
        } catch {
            // Never propagate.
        }
    }

    private static async Task<bool> PostAsync(ClientErrorReport report, string? token) {
        try {
            using var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/client-errors") {
                Content = JsonContent.Create(report)
            };
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await Http.SendAsync(request);
            // 401/400 are NOT retried once sent: the payload is the problem
            // (stale token, invalid payload), so queueing it would retry an
            // entry that can never succeed. Only transport failures and
            // retryable server errors (5xx and 408) are queued for a later
            // flush (e.g. the API was down and is back now).
            return (int)response.StatusCode < 500 && response.StatusCode != HttpStatusCode.RequestTimeout;
        } catch {
            return false;
        }
    }

    private static void Enqueue(ClientErrorReport report) {
        lock (Gate) {
            var list = Load();
            list.Add(report);
            if (list.Count > MaxPending)
                list = list.Skip(list.Count - MaxPending).ToList();
            Save(list);
        }
    }

    private static List<ClientErrorReport> Load() {
        try {
            return !File.Exists(QueuePath)
                ? []
                : JsonSerializer.Deserialize<List<ClientErrorReport>>(File.ReadAllText(QueuePath)) ?? [];
        } catch {
            return [];
        }
    }

    private static void Save(List<ClientErrorReport> list) {
        try {
            if (list.Count == 0) {
                // No file means an empty queue, so Load on a fresh start reads nothing.
                if (File.Exists(QueuePath)) File.Delete(QueuePath);
                return;
            }
            File.WriteAllText(QueuePath, JsonSerializer.Serialize(list));
        } catch {
            // Never propagate.
        }
    }

    private static string PlatformName() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows"
        : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS"
        : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux"
        : "Otro";

    private static string AppVersion() {
        var info = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // Strips build metadata after '+': "1.2.3+abc" becomes "1.2.3"; falls back to the assembly
        // version, then "?".
        return info?.Split('+')[0] ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "?";
    }
}
