namespace Lorsania.Shared;

// Report a client-side error to the server. Carries the client's own context
// (platform, OS, app version, current case/session) and, optionally, verbose detail.
public record ClientErrorReport
{
    /// <summary>
    /// Only Source and Message are required; every context field defaults to null so callers can
    /// report with whatever they have.
    /// </summary>
    public ClientErrorReport(string Source, string Message, string? Severity = null, string? Operation = null, string? Detail = null, string? Platform = null, string? OsVersion = null, string? AppVersion = null, DateTime? OccurredUtc = null, Guid? CaseId = null, Guid? SessionId = null)
    {
        this.Source = Source;
        this.Message = Message;
        this.Severity = Severity;
        this.Operation = Operation;
        this.Detail = Detail;
        this.Platform = Platform;
        this.OsVersion = OsVersion;
        this.AppVersion = AppVersion;
        this.OccurredUtc = OccurredUtc;
        this.CaseId = CaseId;
        this.SessionId = SessionId;
    }

    // Which component noticed it.
    public string? Source { get; init; }

    // Short machine message.
    public string Message { get; init; }

    /// <summary>
    /// Free text with no fixed set of values; null leaves the level unset.
    /// </summary>
    public string? Severity { get; init; }

    // What the client was doing when it failed, e.g. "add-artifact".
    public string? Operation { get; init; }

    // Optional verbose detail.
    public string? Detail { get; init; }

    /// <summary>
    /// Platform, OsVersion and AppVersion describe the reporting client and may each be null.
    /// </summary>
    public string? Platform { get; init; }

    public string? OsVersion { get; init; }

    public string? AppVersion { get; init; }

    // When it happened on the client.
    public DateTime? OccurredUtc { get; init; }

    /// <summary>
    /// Case open on the client when the error occurred; null when there is none.
    /// </summary>
    public Guid? CaseId { get; init; }

    // The scoped client session, when one is still open.
    public Guid? SessionId { get; init; }

    /// <summary>
    /// Out parameters follow constructor order, so positional deconstruction matches positional
    /// construction.
    /// </summary>
    public void Deconstruct(out string? Source, out string Message, out string? Severity, out string? Operation, out string? Detail, out string? Platform, out string? OsVersion, out string? AppVersion, out DateTime? OccurredUtc, out Guid? CaseId, out Guid? SessionId)
    {
        Source = this.Source;
        Message = this.Message;
        Severity = this.Severity;
        Operation = this.Operation;
        Detail = this.Detail;
        Platform = this.Platform;
        OsVersion = this.OsVersion;
        AppVersion = this.AppVersion;
        OccurredUtc = this.OccurredUtc;
        CaseId = this.CaseId;
        SessionId = this.SessionId;
    }
}
