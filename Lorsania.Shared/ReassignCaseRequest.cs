/*
 * Carries only the Guid of the user that a case should be reassigned to.
 */
namespace Lorsania.Shared;

public record ReassignCaseRequest(Guid NewResponsibleUserId);
