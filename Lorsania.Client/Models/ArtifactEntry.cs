namespace Lorsania.Client.Models;

/// <summary>
/// Artefacto capturado con su hash y sello de tiempo RFC 3161.
/// </summary>
public record ArtifactEntry(
    int Index,
    string FileName,
    string FullPath,
    string Hash,          // SHA-256 hex
    DateTime TimestampUtc, // From TSA response
    string TokenFingerprint, // SHA-256 of the .tsr token
    string PolicyId,      // TSA policy OID
    string TsaUrl,
    byte[] RawToken,      // .tsr binary for storage
    string? UploadStatus,
    bool IsOfflineCapture = false);
