namespace Lorsania.Shared;

/// <summary>
/// Field names in the multipart upload that carries each artefact's collection
/// metadata alongside its binary part.
///
/// Field names are written as snake_case strings rather than C# property
/// names so the wire format stays stable across renames. The values are
/// reused on both sides — never rename one without renaming the other.
/// </summary>
public static class MultipartFieldNames
{
    // ---- Per-bag fields --------------------------------------------------
    /// <summary>Artefact ordinal inside the bag.</summary>
    public const string ArtifactIndex = "artifact_index";

    /// <summary>Multipart file part name.</summary>
    public const string ArtifactFile = "artifact";

    /// <summary>Hash of the artefact.</summary>
    public const string ArtifactHash = "artifact_hash";

    /// <summary>UTC capture timestamp.</summary>
    public const string TimestampUtc = "timestamp_utc";

    /// <summary>Token fingerprint for this artefact.</summary>
    public const string TokenFingerprint = "token_fingerprint";

    /// <summary>TSA policy OID.</summary>
    public const string TsaPolicyId = "tsa_policy_id";

    /// <summary>TSA endpoint URL that returned this artefact's token.</summary>
    public const string TsaUrl = "tsa_url";

    /// <summary>Timestamp token returned by the TSA.</summary>
    public const string TimestampToken = "timestamp_token";

    /// <summary>"true"/"false" — whether the artefact's timestamp was deferred.</summary>
    public const string TimestampWasDeferred = "timestamp_was_deferred";

    /// <summary>"true"/"false" — whether the artefact is a session video.</summary>
    public const string IsSessionVideo = "is_session_video";

    /// <summary>UTC creation time of the source file.</summary>
    public const string SourceCreatedUtc = "source_created_utc";

    /// <summary>UTC last-write time of the source file.</summary>
    public const string SourceModifiedUtc = "source_modified_utc";

    /// <summary>UTC last-access time of the source file.</summary>
    public const string SourceAccessedUtc = "source_accessed_utc";

    /// <summary>Local path of the source file.</summary>
    public const string SourcePath = "source_path";

    // ---- Capture geolocation ---------------------------------------------
    /// <summary>Capture latitude.</summary>
    public const string CaptureLatitude = "capture_latitude";

    /// <summary>Capture longitude.</summary>
    public const string CaptureLongitude = "capture_longitude";

    /// <summary>Accuracy radius of the capture location in metres.</summary>
    public const string CaptureAccuracyMeters = "capture_accuracy_meters";

    /// <summary>Short descriptor of how the coordinates were obtained.</summary>
    public const string CaptureMetadata = "capture_metadata";

    // ---- Local chained-hash ----------------------------------------------
    /// <summary>Client-side chained hash of this artefact.</summary>
    public const string LocalChainedHash = "local_chained_hash";

    /// <summary>Companion to <see cref="LocalChainedHash"/>: the previous artefact's chained hash.</summary>
    public const string PreviousLocalChainedHash = "previous_local_chained_hash";
}
