/*
 * Records that link a party to a case under a role, for reading and adding.
 */
namespace Lorsania.Shared;

/// <summary>
/// Id names the link itself, separate from both CaseId and PartyId.
/// </summary>
public record CasePartySummary(
    Guid          Id,
    Guid          CaseId,
    Guid          PartyId,
    CasePartyRole Role);

/// <summary>
/// This record carries no CaseId.
/// </summary>
public record AddCasePartyRequest(
    Guid          Id,
    Guid          PartyId,
    CasePartyRole Role);
