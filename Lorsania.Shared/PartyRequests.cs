/*
 * Immutable records for a party: a summary carrying the organization, audit timestamps and editor
 * names, and a creation payload holding the same editable fields.
 */
namespace Lorsania.Shared;

public record PartySummary(
    Guid Id,
    Guid OrganizationId,
    PartyType Type,
    CasePartyRole Role,
    string Name,
    string? TaxId,
    string? Email,
    string? Phone,
    string? Address,
    string? City,
    string? Province,
    string? ContactPerson,
    string? Notes,
    DateTime CreatedUtc,
    DateTime ModifiedUtc,
    string? CreatedByName,
    string? ModifiedByName
);

/// <summary>
/// The caller supplies the Id here, while the summary's organization and audit fields are absent.
/// </summary>
public record CreatePartyRequest(
    Guid Id,
    PartyType Type,
    CasePartyRole Role,
    string Name,
    string? TaxId,
    string? Email,
    string? Phone,
    string? Address,
    string? City,
    string? Province,
    string? ContactPerson,
    string? Notes
);
