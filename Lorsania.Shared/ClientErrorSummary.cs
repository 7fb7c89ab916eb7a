/*
 * Holds one client error report as an immutable record with value-based equality.
 */
namespace Lorsania.Shared;

/// <summary>
/// Only Id and CreatedUtc are non-nullable; every other field may be absent.
/// </summary>
public record ClientErrorSummary(
    Guid Id,
    DateTime CreatedUtc,
    DateTime? OccurredUtc,
    Guid? OrganizationId,
    string? OrganizationName,
    string? UserName,
    string? UserEmail,
    string? Source,
    string? Platform,
    string? OsVersion,
    string? AppVersion,
    string? Severity,
    string? Operation,
    string? Message,
    string? Detail,
    Guid? CaseId,
    Guid? SessionId,
    string? IpAddress);
