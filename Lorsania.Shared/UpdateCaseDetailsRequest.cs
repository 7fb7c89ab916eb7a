/*
 * Carries a case's new name, an optional description and case type id, and optional free-text
 * sections such as background and conclusions; only Name is non-nullable.
 */
namespace Lorsania.Shared;

public record UpdateCaseDetailsRequest(
    string Name,
    string? Description,
    Guid? CaseTypeId,
    string? QuestionsRaised,
    string? InformationProvided,
    string? Background,
    string? ExpertiseObjective,
    string? ActionsToPerform,
    string? Conclusions);
