/*
 * Defines how a lead is read back and the request used to create one, both as immutable records.
 */
namespace Lorsania.Shared;

/// <summary>
/// Message is non-nullable here, even though CreateLeadRequest lets it default to null.
/// </summary>
public record LeadSummary(
    Guid Id,
    DateTime CreatedUtc,
    string Name,
    string Email,
    string? Organization,
    string? Segment,
    string Message,
    string? Language,
    string? IpAddress,
    LeadStatus Status,
    DateTime? StatusChangedUtc,
    string? StatusChangedByName);

/// <summary>
/// Only Name and Email must be passed; any omitted optional argument becomes null.
/// </summary>
public record CreateLeadRequest(
    string Name,
    string Email,
    string? Organization = null,
    string? Segment = null,
    string? Message = null,
    string? Language = null,
    string? Website = null);
