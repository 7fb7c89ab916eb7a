/*
 * Wraps the REST calls the client makes for cases, sessions and artifact uploads, all over one
 * HttpClient whose base address comes from ApiConfig.BaseUrl. SetAccessToken stores a bearer
 * header that every later request on this instance carries. Each write method calls
 * EnsureSuccessStatusCode, which throws HttpRequestException on a non-success status. That
 * exception carries a StatusCode, so ConnectivityFailureClassifier does not count it as a
 * connectivity failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Lorsania.Client.Localization;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

public class ApiService {
    private readonly HttpClient _http;

    public ApiService() {
        // The 30-minute timeout applies to every request on this client, including whole artifact
        // file uploads.
        _http = new HttpClient {
            BaseAddress = new Uri(ApiConfig.BaseUrl),
            Timeout = TimeSpan.FromMinutes(30)
        };
        _http.DefaultRequestHeaders.Add("X-Lorsania-Source", "client");
    }

    /// <summary>
    /// Replaces the Authorization header in the shared defaults, so it applies to all later calls
    /// but not to requests already sent.
    /// </summary>
    public void SetAccessToken(string accessToken) =>
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

    /// <summary>
    /// A JSON null body yields an empty list, while a non-success status makes GetFromJsonAsync
    /// throw.
    /// </summary>
    public async Task<List<CaseSummary>> GetCasesAsync() =>
        await _http.GetFromJsonAsync<List<CaseSummary>>("/api/v1/cases") ?? new List<CaseSummary>();

    /// <summary>
    /// Creates or updates the case with the given id (the PUT upsert endpoint).
    /// A new id is generated when none is passed.
    /// </summary>
    public async Task<CaseSummary> CreateCaseAsync(
        string name, string description, Guid? id = null, DateTime? createdUtc = null) {
        // The same id goes into both the URL and the body, so calling again with a known id
        // addresses that case instead of creating another one.
        var caseId = id ?? Guid.NewGuid();
        var response = await _http.PutAsJsonAsync($"/api/v1/cases/{caseId}", new CreateCaseRequest(
            caseId, name, description, null, createdUtc ?? DateTime.UtcNow));

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CaseSummary>()
            ?? throw new InvalidOperationException(Loc.T("Api_InvalidCreateCase"));
    }

    public async Task CreateSessionAsync(
        Guid sessionId, Guid caseId, string examinerName, string? targetMachineDescription = null, DateTime? createdUtc = null) {
        var response = await _http.PutAsJsonAsync($"/api/v1/sessions/{sessionId}", new CreateSessionRequest(
            sessionId, caseId, examinerName, targetMachineDescription, createdUtc ?? DateTime.UtcNow, null, null, null));

        response.EnsureSuccessStatusCode();
    }

    public async Task UploadArtifactAsync(
        Guid sessionId,
        Guid artifactId,
        int index,
        string artifactPath,
        string hash,
        TimestampResult timestamp,
        bool timestampWasDeferred,
        bool isSessionVideo = false,
        SourceFileMetadata? source = null,
        string? localChainedHash = null,
        string? previousLocalChainedHash = null,
        string? fileName = null) {
        using var form = new MultipartFormDataContent();

        // Both chained hashes are sent together or not at all. If only one of them is non-empty,
        // neither is added.
        if (!string.IsNullOrEmpty(localChainedHash) && !string.IsNullOrEmpty(previousLocalChainedHash)) {
            form.Add(new StringContent(localChainedHash), "local_chained_hash");
            form.Add(new StringContent(previousLocalChainedHash), "previous_local_chained_hash");
        }

        if (source is not null) {
            // Each present timestamp is written in the round-trip "O" format, which keeps the
            // DateTime kind. Null timestamps and a blank path are left out of the form.
            if (source.CreatedUtc.HasValue)
                form.Add(new StringContent(source.CreatedUtc.Value.ToString("O")), "source_created_utc");
            if (source.ModifiedUtc.HasValue)
                form.Add(new StringContent(source.ModifiedUtc.Value.ToString("O")), "source_modified_utc");
            if (source.AccessedUtc.HasValue)
                form.Add(new StringContent(source.AccessedUtc.Value.ToString("O")), "source_accessed_utc");
            if (!string.IsNullOrWhiteSpace(source.Path))
                form.Add(new StringContent(source.Path), "source_path");
        }

        form.Add(new StringContent(index.ToString()), "artifact_index");
        form.Add(new StringContent(hash), "artifact_hash");
        form.Add(new StringContent(timestamp.TimestampUtc.ToString("O")), "timestamp_utc");
        form.Add(new StringContent(timestamp.TokenFingerprint), "token_fingerprint");
        form.Add(new StringContent(timestamp.PolicyId), "tsa_policy_id");
        form.Add(new StringContent(timestamp.TsaUrl), "tsa_url");
        // bool.ToString sends "True" or "False".
        form.Add(new StringContent(timestampWasDeferred.ToString()), "timestamp_was_deferred");
        form.Add(new StringContent(isSessionVideo.ToString()), "is_session_video");
        form.Add(new ByteArrayContent(timestamp.RawToken), "timestamp_token", "timestamp.tsr");

        // The file is opened only after all text fields are added, and it is streamed from disk as
        // the request is sent. await using keeps it open until the PUT has finished.
        await using var artifactStream = File.OpenRead(artifactPath);
        var artifactContent = new StreamContent(artifactStream);
        artifactContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // A blank fileName falls back to the file-name part of artifactPath.
        form.Add(artifactContent, "artifact",
            string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(artifactPath) : fileName);

        var response = await _http.PutAsync($"/api/v1/sessions/{sessionId}/artifacts/{artifactId}", form);
        response.EnsureSuccessStatusCode();
    }

    public async Task CloseSessionAsync(Guid sessionId) {
        // Posts with no content, so only the URL identifies the session.
        var response = await _http.PostAsync($"/api/v1/sessions/{sessionId}/close", null);
        response.EnsureSuccessStatusCode();
    }
}
