using System.Linq;

namespace Lorsania.Client.Services;

/// <summary>
/// User-visible error text must stay short even when an exception.Message is
/// enormous. The full traceback goes to ErrorReporter.
/// </summary>
internal static class ErrorText {
    public const int MaxLength = 110;

    public static string Short(string? text) {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;
        // First line, then hard cap.
        var firstLine = text.Split('\n', '\r', '|')[0].Trim();
        // Text starting with a line break gives an empty first segment, so the whole trimmed text
        // is used instead.
        if (firstLine.Length == 0) firstLine = text.Trim();
        return firstLine.Length <= MaxLength
            ? firstLine
            : firstLine[..(MaxLength - 1)].TrimEnd() + "…";
    }

    /// <summary>Shortens only the string arguments of a message-format pair,
    /// leaving typed placeholder arguments (ints, file counts, ...) intact.</summary>
    public static object[] ShortArgs(object[] args) =>
        args.Select(a => a is string s ? Short(s) : a).ToArray();
}
