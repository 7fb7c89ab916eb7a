using System;

namespace Lorsania.Shared;

/// <summary>
/// Client-signed declaration sent by the web app at upload time. The host stores it
/// alongside the artifact essential data as "attempt" evidence.
/// </summary>
/// <param name="SourceKind">File, Photo or CapturedMedia.</param>
/// <param name="DeclaredHash">sha256:&lt;hex&gt; reported by the signer.</param>
/// <param name="TimestampUtc">When the signer believes this occurred.</param>
/// <param name="TimestampWasDeferred">UI marked the time unverifiable when it was created.</param>
/// <param name="Latitude">Settled approximate position, if any.</param>
/// <param name="Longitude">Settled approximate position, if any.</param>
/// <param name="AccuracyMeters">Reported accuracy of that position.</param>
/// <param name="SourceCreatedUtc">File-system metadata reported by a local Browser/Electron host.</param>
/// <param name="SourceModifiedUtc">File-system metadata reported by a local Browser/Electron host.</param>
/// <param name="SourceAccessedUtc">File-system metadata reported by a local Browser/Electron host.</param>
/// <param name="SourcePath">Host-reported local source path for diagnostics and exports.</param>
/// <param name="LocalChainedHash">Per-host append-only hash chain value reported before upload.</param>
/// <param name="PreviousLocalChainedHash">Previous client-chain value used to form this entry.</param>
/// <param name="CaptureLatitude">Optional browser/OS camera geolocation captured by a native host.</param>
/// <param name="CaptureLongitude">Optional browser/OS camera geolocation captured by a native host.</param>
/// <param name="CaptureAccuracyMeters">Accuracy returned with the optional camera geolocation.</param>
/// <param name="CaptureMetadataJson">Raw native camera/capture metadata JSON captured by the host.</param>
public record ClientDeclared(
    string SourceKind,
    string DeclaredHash,
    DateTime TimestampUtc,
    bool TimestampWasDeferred,
    double? Latitude,
    double? Longitude,
    double? AccuracyMeters,
    DateTime? SourceCreatedUtc = null,
    DateTime? SourceModifiedUtc = null,
    DateTime? SourceAccessedUtc = null,
    string? SourcePath = null,
    string? LocalChainedHash = null,
    string? PreviousLocalChainedHash = null,
    double? CaptureLatitude = null,
    double? CaptureLongitude = null,
    double? CaptureAccuracyMeters = null,
    string? CaptureMetadataJson = null);
