/*
 * Describes a stored verification access contact of a case; both TOTP fields default to null, so
 * constructors may omit them.
 */
namespace Lorsania.Shared;

public record VerificationAccessContactSummary(
    Guid Id,
    Guid CaseId,
    string Name,
    string? Phone,
    string? Email,
    DateTime CreatedUtc,
    string? TotpProvisioningUri = null,
    string? TotpQrPngDataUri = null);
