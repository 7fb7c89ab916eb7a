/*
 * Holds a recorder's path, version, SHA-256 and capture method.
 */
namespace Lorsania.Client.Services;

public sealed record RecorderToolInfo(string Path, string Version, string Sha256, string CaptureMethod);
