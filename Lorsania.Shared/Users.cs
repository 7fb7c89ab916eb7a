/*
 * Immutable records that carry user data: requests to create, update or turn off two-factor
 * sign-in, and a summary that adds organization, audit names and times.
 */
namespace Lorsania.Shared;

/// <summary>
/// Phone and NationalId default to null, so callers may omit them.
/// </summary>
public record CreateUserRequest(
    Guid Id,
    string FullName,
    string Email,
    string Password,
    UserRole Role,
    DateTime CreatedUtc,
    string? Phone = null,
    string? NationalId = null);

public record DisableTwoFactorRequest(
    string Password);

public record UpdateUserRequest(
    string FullName,
    string Email,
    UserRole Role,
    string? Phone,
    string? NationalId);

/// <summary>
/// When omitted, AvatarUpdatedUtc is null and TwoFactorMethod is None.
/// </summary>
public record UserSummary(
    Guid Id,
    Guid OrganizationId,
    string FullName,
    string Email,
    UserRole Role,
    string? Phone,
    string? NationalId,
    DateTime CreatedUtc,
    DateTime ModifiedUtc,
    string CreatedByName,
    string ModifiedByName,
    DateTime? AvatarUpdatedUtc = null,
    TwoFactorMethod TwoFactorMethod = TwoFactorMethod.None);
