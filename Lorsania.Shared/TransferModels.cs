using System;

namespace Lorsania.Shared;

/// <summary>
/// One row of a session's artifact manifest, carrying the local hash chain
/// and the trusted timestamp the artifact was sealed with.
///
/// The server-attested second chain (fields prefixed with <c>Server</c>), the
/// chain hashes and the attestation are optional and default to null; see
/// <see cref="ArtifactAttestation"/>.
/// </summary>
public record ArtifactSummary(
    Guid Id,
    Guid SessionId,
    int Index,
    string FileName,
    string Hash,
    DateTime TimestampUtc,
    string TokenFingerprint,
    string PolicyId,
    string TsaUrl,
    bool TimestampWasDeferred,
    bool IsSessionVideo,
    DateTime? ServerTimestampUtc = null,
    string ServerTokenFingerprint = null,
    string ServerPolicyId = null,
    string ServerTsaUrl = null,
    string ChainedHash = null,
    string PreviousChainedHash = null,
    ArtifactAttestation Attestation = null);

/// <summary>
/// The server's re-verification of one artifact: what the server observed,
/// what the client declared, and whether the local chain matches.
/// </summary>
public record ArtifactAttestation(
    ServerAttested Server,
    ClientDeclared Client,
    bool? LocalChainMatches = null);

/// <summary>
/// What the server itself observed and recomputed about this upload, kept
/// verbatim so the UI can show exactly what was observed.
/// </summary>
public record ServerAttested(
    string RecomputedHash,
    DateTime? ReceivedUtc,
    string ChainedHash,
    string PreviousChainedHash,
    DateTime? TimestampUtc,
    string TsaUrl,
    string ObservedClientIp,
    string MetadataHash = null,
    string UploadIp = null,
    string UploadHost = null,
    string UploadCity = null,
    string UploadCountry = null);
