namespace Lorsania.Shared;

// Picklist summary.
public record CaseTypeSummary(
    Guid     Id,
    string   Name,
    DateTime CreatedUtc,
    DateTime ModifiedUtc,
    string   CreatedByName,
    string   ModifiedByName);

// Create request (Id supplied by the client).
public record CreateCaseTypeRequest(
    Guid   Id,
    string Name);
