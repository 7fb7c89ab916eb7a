namespace Lorsania.Shared;

// API-facing DTO. Deliberately has no PasswordHash / SecurityStamp —those
// never leave the server.
public record PlatformUserSummary(
    Guid Id,
    string FullName,
    string Email,
    UserRole Role,
    Guid OrganizationId,
    string OrganizationName,
    DateTime CreatedUtc);
