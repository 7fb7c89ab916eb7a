// Stand-in for the evidence API (the calls of the client's ApiService, AuthService and
// ErrorReporter) and for the RFC 3161 time-stamping authority; not the real servers.
// Start: dotnet Lorsania.StandIns.dll --urls http://127.0.0.1:5080 --data <folder>
using System.Security.Cryptography;
using Lorsania.Shared;
using Lorsania.StandIns;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
// Session videos can be large; the client streams each one in a single request.
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
var app = builder.Build();

var store = new Store(app.Configuration["data"] ?? "stand-in-data", Path.Combine(AppContext.BaseDirectory, "seed.json"));
var tsa = new TimeStampAuthority();
app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"stand-in listening on {string.Join(", ", app.Urls)}, data in {store.DataPath}"));

void Log(string line) => Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {line}");

IResult Refuse(int status, string why)
{
    Log($"refused ({status}): {why}");
    return Results.Text(why, statusCode: status);
}

UserSummary? Caller(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.Ordinal) ? store.UserForToken(header["Bearer ".Length..]) : null;
}

app.MapPost("/api/v1/auth/login", (LoginRequest body) =>
{
    var account = store.FindAccount(body.Email, body.Password);
    if (account is null) return Refuse(401, $"login {body.Email}: wrong e-mail or password");
    if (account.User.TwoFactorMethod != TwoFactorMethod.None)
        return Refuse(403, $"login {body.Email}: two-step sign-in ({account.User.TwoFactorMethod}) required");
    Log($"login {body.Email}: token issued");
    return Results.Ok(store.IssueToken(account.User));
});

app.MapGet("/api/v1/cases", (HttpRequest request) =>
{
    if (Caller(request) is not { } user) return Refuse(401, "GET cases: no valid token");
    var cases = store.Cases.Values.Where(c => c.OrganizationId == user.OrganizationId).OrderBy(c => c.CreatedUtc).ToList();
    Log($"GET cases for {user.Email}: {cases.Count} case(s) of the organization");
    return Results.Ok(cases);
});

app.MapPut("/api/v1/cases/{id:guid}", (Guid id, CreateCaseRequest body, HttpRequest request) =>
{
    if (Caller(request) is not { } user) return Refuse(401, $"PUT case {id}: no valid token");
    // A retried PUT updates the same case; creation facts stay as first recorded.
    store.Cases.TryGetValue(id, out var existing);
    var saved = new CaseSummary(id, user.OrganizationId, body.ResponsibleUserId ?? user.Id, body.Name, body.Description,
        existing?.CreatedUtc ?? body.CreatedUtc, body.CaseTypeId, body.QuestionsRaised, body.InformationProvided,
        body.Background, body.ExpertiseObjective, body.ActionsToPerform, DateTime.UtcNow,
        existing?.CreatedByName ?? user.FullName, user.FullName, existing?.VerificationToken ?? Guid.NewGuid(),
        body.Conclusions, RetentionMode: body.RetentionMode, TimestampProvider: body.TimestampProvider);
    store.Save(saved);
    Log($"PUT case {id} '{body.Name}': {(existing is null ? "created" : "updated")}");
    return Results.Ok(saved);
});

app.MapPut("/api/v1/sessions/{id:guid}", (Guid id, CreateSessionRequest body, HttpRequest request) =>
{
    if (Caller(request) is not { } user) return Refuse(401, $"PUT session {id}: no valid token");
    if (!store.Cases.TryGetValue(body.CaseId, out var @case) || @case.OrganizationId != user.OrganizationId)
        return Refuse(404, $"PUT session {id}: unknown case {body.CaseId}");
    store.Sessions.TryGetValue(id, out var existing);
    store.Save(new SessionSummary(id, body.CaseId, body.ExaminerName, body.TargetMachineDescription, body.CreatedUtc,
        existing?.ClosedUtc, existing?.VerificationToken ?? Guid.NewGuid(), body.TargetMachineOperatingSystem,
        body.TargetMachineSerialNumber, body.TargetMachineLocation));
    Log($"PUT session {id} of case {body.CaseId}: {(existing is null ? "created" : "updated")}");
    return Results.Ok();
});

app.MapPut("/api/v1/sessions/{id:guid}/artifacts/{artifactId:guid}", async (Guid id, Guid artifactId, HttpRequest request) =>
{
    if (Caller(request) is null) return Refuse(401, $"PUT artifact {artifactId}: no valid token");
    if (!store.Sessions.TryGetValue(id, out var session)) return Refuse(404, $"PUT artifact {artifactId}: unknown session {id}");
    if (session.ClosedUtc is not null) return Refuse(409, $"PUT artifact {artifactId}: session {id} is closed");
    if (!request.HasFormContentType) return Refuse(400, $"PUT artifact {artifactId}: not a multipart form");

    var form = await request.ReadFormAsync();
    var file = form.Files[MultipartFieldNames.ArtifactFile];
    if (file is null) return Refuse(400, $"PUT artifact {artifactId}: no '{MultipartFieldNames.ArtifactFile}' part");

    var folder = Path.Combine(store.DataPath, "files", artifactId.ToString());
    Directory.CreateDirectory(folder);
    var storedPath = Path.Combine(folder, Path.GetFileName(file.FileName));
    string sha256;
    await using (var target = File.Create(storedPath))
    {
        await file.CopyToAsync(target);
        target.Position = 0;
        sha256 = Convert.ToHexString(await SHA256.HashDataAsync(target)).ToLowerInvariant();
    }

    var declared = form[MultipartFieldNames.ArtifactHash].ToString();
    if (!string.Equals(declared, sha256, StringComparison.OrdinalIgnoreCase))
    {
        Directory.Delete(folder, true);
        return Refuse(400, $"PUT artifact {artifactId}: SHA-256 {sha256} differs from artifact_hash '{declared}'");
    }

    string? tokenPath = null;
    if (form.Files[MultipartFieldNames.TimestampToken] is { Length: > 0 } token)
    {
        tokenPath = Path.Combine(folder, "timestamp.tsr");
        await using var tokenFile = File.Create(tokenPath);
        await token.CopyToAsync(tokenFile);
    }

    var fields = form.ToDictionary(f => f.Key, f => f.Value.ToString());
    store.Save(new StoredArtifact(artifactId, id, file.FileName, storedPath, file.Length, sha256, tokenPath, fields, DateTime.UtcNow));
    Log($"PUT artifact {artifactId} '{file.FileName}' ({file.Length} bytes, sha256 {sha256}) in session {id}" +
        $"{(fields.GetValueOrDefault(MultipartFieldNames.IsSessionVideo) == "True" ? " as the session video" : "")}");
    return Results.Ok();
});

app.MapPost("/api/v1/sessions/{id:guid}/close", (Guid id, HttpRequest request) =>
{
    if (Caller(request) is null) return Refuse(401, $"close session {id}: no valid token");
    if (!store.Sessions.TryGetValue(id, out var session)) return Refuse(404, $"close session {id}: unknown session");
    store.Save(session with { ClosedUtc = session.ClosedUtc ?? DateTime.UtcNow });
    Log($"close session {id}: closed");
    return Results.Ok();
});

app.MapPost("/api/v1/client-errors", (ClientErrorReport body, HttpRequest request) =>
{
    // Reports may come before sign-in, so a missing token is taken; a wrong one is not.
    if (request.Headers.Authorization.Count > 0 && Caller(request) is null)
        return Refuse(401, "client error report: token not valid");
    store.Save(body);
    Log($"client error report stored: {body.Operation} '{body.Message}' (case {body.CaseId}, session {body.SessionId})");
    return Results.Ok();
});

app.MapPost("/tsr", async (HttpRequest request) =>
{
    using var buffer = new MemoryStream();
    await request.Body.CopyToAsync(buffer);
    try
    {
        var reply = tsa.Answer(buffer.ToArray());
        Log($"TSA: timestamp issued ({reply.Length} bytes)");
        return Results.Bytes(reply, "application/timestamp-reply");
    }
    catch (Exception ex)
    {
        // A query that cannot be read or answered ends here as a plain-text HTTP 400, whereas an
        // RFC 3161 time-stamping authority answers a bad request with a DER TimeStampResp whose
        // status is a rejection.
        return Refuse(400, $"TSA: not a timestamp query ({ex.Message})");
    }
});

app.Run();
