/*
 * Pairs a session with its artifacts; downloads are allowed unless set otherwise, and coherence is
 * optional.
 */
namespace Lorsania.Shared;

public record SessionWithArtifacts(
    SessionSummary Session,
    List<ArtifactSummary> Artifacts,
    bool ArtifactsDownloadable = true,
    TemporalCoherenceSummary? Coherence = null);
