/*
 * Carries two flags: whether a case's verification is public and whether its artifacts can be
 * downloaded.
 */
namespace Lorsania.Shared;

public record UpdateCaseVerificationSettingsRequest(
    bool VerificationIsPublic,
    bool ArtifactsDownloadable);
