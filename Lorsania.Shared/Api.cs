/*
 * Immutable records define session data passed in requests and responses, and the verification
 * record nests a session summary with its artifact list.
 */
namespace Lorsania.Shared;

/// <summary>
/// Location and target-machine fields are optional and default to null, so callers may omit them.
/// </summary>
public record CreateSessionRequest(
    Guid Id,
    Guid CaseId,
    string ExaminerName,
    string TargetMachineDescription,
    DateTime CreatedUtc,
    double? Latitude = null,
    double? Longitude = null,
    double? LocationAccuracyMeters = null,
    string? TargetMachineOperatingSystem = null,
    string? TargetMachineSerialNumber = null,
    string? TargetMachineLocation = null);

public record SessionSummary(
    Guid Id,
    Guid CaseId,
    string ExaminerName,
    string TargetMachineDescription,
    DateTime CreatedUtc,
    DateTime? ClosedUtc,
    Guid VerificationToken,
    string? TargetMachineOperatingSystem,
    string? TargetMachineSerialNumber,
    string? TargetMachineLocation,
    DateTime? RetainUntilUtc = null,
    DateTime? EvidenceDeletedUtc = null);

/// <summary>
/// The nullable flag lets the request carry true, false or no value.
/// </summary>
public record SetSessionDownloadOverrideRequest(
    bool? ArtifactsDownloadable);

/// <summary>
/// Unless set, artifacts count as downloadable and Coherence is null.
/// </summary>
public record VerificationDetail(
    string OrganizationName,
    string CaseName,
    SessionSummary Session,
    List<ArtifactSummary> Artifacts,
    bool ArtifactsDownloadable = true,
    TemporalCoherenceSummary? Coherence = null);
