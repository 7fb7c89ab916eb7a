using System;
using System.IO;

namespace Lorsania.Client.Services;

/// <summary>File system timestamps of a source file.</summary>
public record SourceFileMetadata(DateTime? CreatedUtc, DateTime? ModifiedUtc, DateTime? AccessedUtc, string Path);

/// <summary>
/// Reads a source file's timestamps and reproduces them on a copy.
/// </summary>
public static class SourceFileMetadataReader
{
    /// <summary>Null if the path isn't an accessible file.</summary>
    public static SourceFileMetadata? TryRead(string path)
    {
        try
        {
            var info = new FileInfo(path);
            if (!info.Exists) return null;
            // The three timestamps are captured together so the copy can be given the source's
            // values.
            return new SourceFileMetadata(
                info.CreationTimeUtc,
                info.LastWriteTimeUtc, info.LastAccessTimeUtc, info.FullName);
        }
        catch { return null; }   // metadata capture is best-effort; the copy still proceeds
    }

    /// <summary>Best-effort: sets the recorded timestamps on the copy.</summary>
    public static void ApplyTo(string copyPath, SourceFileMetadata? source)
    {
        if (source is null) return;
        try
        {
            // Each timestamp is set only if recorded; setting LastWrite before LastAccess avoids a
            // write bumping access time afterwards.
            if (source.CreatedUtc is { } created) File.SetCreationTimeUtc(copyPath, created);
            if (source.ModifiedUtc is { } modified) File.SetLastWriteTimeUtc(copyPath, modified);
            if (source.AccessedUtc is { } accessed) File.SetLastAccessTimeUtc(copyPath, accessed);
        }
        catch { /* the copy itself is unaffected */ }
    }
}
