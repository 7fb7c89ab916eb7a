/*
 * Groups one case's summary with its sessions, their artifacts, and its parties.
 */
namespace Lorsania.Shared;

public record CaseDetail(
    CaseSummary Case,
    List<SessionWithArtifacts> Sessions,
    List<CasePartySummary> Parties);
