/*
 * Immutable payload of an organization's editable details, where only Name is non-nullable.
 */
namespace Lorsania.Shared;

public record UpdateOrganizationRequest(
    string Name,
    string? TaxId,
    string? Address,
    string? City,
    string? Province,
    string? Phone,
    string? Email,
    string? Website,
    string? ContactPerson,
    string? Notes
);
