/*
 * Carries a single flag that turns web monitoring on or off for a case.
 */
namespace Lorsania.Shared;

public record UpdateCaseWebMonitoringRequest(bool Enabled);
