/*
 * Builds a printable HTML report for one session as a single string. The output has a styled head,
 * a heading, an optional no-video warning, a metadata table, an artifact table ordered by index,
 * and a footer stamped with the build time. Labels come from Loc.T. Text values in the body go
 * through Escape, and times go through FormatUtc.
 */
using System.Text;
using Lorsania.Client.Localization;
using Lorsania.Client.Models;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

public static class PrintableReportService
{
    public static string BuildHtml(CaseSummary caso, Guid sessionId, string examinerName,
        DateTime createdUtc, DateTime? closedUtc, bool wasOffline, IEnumerable<ArtifactEntry> artifacts,
        bool hasVideo = true, RecorderToolInfo recorder = null)
    {
        var sb = new StringBuilder();
        // The $$ raw string keeps single braces in the CSS literal, so only the {{...}} holes are
        // interpolated.
        sb.Append($$"""
            <!DOCTYPE html>
            <html lang="{{Loc.T("Rep_Lang")}}">
            <head>
            <meta charset="utf-8" />
            <title>{{Loc.T("Rep_Title")}}</title>
            <style>
                body { font-family: Segoe UI, Arial, sans-serif; color: #061833; background: #fff; margin: 32px; }
                h1 { font-size: 20px; margin-bottom: 2px; color: #061833; }
                h2 { font-size: 14px; margin-top: 28px; border-bottom: 2px solid #0D4EA6; color: #061833; padding-bottom: 4px; }
                .subtitle { color: #4B5B78; font-size: 12px; margin-top: 0; }
                table { width: 100%; border-collapse: collapse; margin-top: 8px; font-size: 11px; }
                th, td { border: 1px solid #C5CDD9; padding: 6px 8px; text-align: left; vertical-align: top; }
                th { background: #E6ECF3; color: #061833; }
                .mono { font-family: Consolas, monospace; word-break: break-all; }
                .deferred { color: #b03030; font-weight: bold; }
                .warn { border: 2px solid #b03030; background: #FDECEC; color: #7F1D1D; padding: 8px 12px; margin: 14px 0; font-size: 12px; font-weight: bold; }
                .meta-table td:first-child { font-weight: bold; width: 180px; color: #061833; }
                .meta-table td, .meta-table th { border: none; padding: 3px 8px 3px 0; }
                footer { margin-top: 32px; font-size: 10px; color: #6B7A94; border-top: 1px solid #C5CDD9; padding-top: 8px; }
                @media print { body { margin: 12mm; } }
            </style>
            </head>
            <body>
            """);

        sb.Append($"<h1>{Escape(Loc.T("Rep_Heading", caso.Name))}</h1>");
        sb.Append($"<p class=\"subtitle\">{Escape(Loc.T("Rep_Subtitle"))}</p>");
        // The warning appears only when the caller passes hasVideo as false. Callers that omit the
        // argument get no warning, because it defaults to true.
        if (!hasVideo)
        {
            sb.Append($"<p class=\"warn\">{Escape(Loc.T("Rep_NoVideo"))}</p>");
        }

        sb.Append("<table class=\"meta-table\">");
        AppendMetaRow(sb, Loc.T("Rep_Case"), caso.Name);
        // The description row is left out when the description is null, empty or only whitespace.
        if (!string.IsNullOrWhiteSpace(caso.Description))
        {
            AppendMetaRow(sb, Loc.T("Rep_CaseDescription"), caso.Description);
        }

        AppendMetaRow(sb, Loc.T("Rep_Session"), sessionId.ToString());
        AppendMetaRow(sb, Loc.T("Rep_Examiner"), examinerName);
        AppendMetaRow(sb, Loc.T("Rep_Started"), FormatUtc(createdUtc));
        // A session that has not been closed (closedUtc is null) shows a dash instead of a time.
        AppendMetaRow(sb, Loc.T("Rep_Closed"), !closedUtc.HasValue ? "—" : FormatUtc(closedUtc.Value));
        AppendMetaRow(sb, Loc.T("Rep_Mode"),
            Loc.T(wasOffline ? "Rep_ModeOffline" : "Rep_ModeOnline"));
        if (recorder != null)
        {
            // The cell shows the version alone when CaptureMethod is null or empty. Otherwise it
            // shows the version, then " · ", then the localized capture text.
            AppendMetaRow(sb, Loc.T("Rep_Recorder"),
                recorder.Version + (string.IsNullOrEmpty(recorder.CaptureMethod) ? "" : " · " + Loc.T("Rep_RecorderCapture", recorder.CaptureMethod)));
            AppendMetaRow(sb, Loc.T("Rep_RecorderHash"), recorder.Sha256);
        }
        sb.Append("</table>");

        sb.Append($"<h2>{Escape(Loc.T("Rep_Artifacts"))}</h2>");
        // Sorting by Index makes the row order independent of the order the caller enumerates.
        // ToList reads the sequence once, and its Count picks between the empty message and the
        // table.
        var ordered = artifacts.OrderBy(a => a.Index).ToList();
        if (ordered.Count == 0)
        {
            sb.Append($"<p>{Escape(Loc.T("Rep_NoArtifacts"))}</p>");
        }
        else
        {
            sb.Append($"<table><thead><tr><th>#</th><th>{Escape(Loc.T("Rep_ColName"))}</th><th>SHA-256</th><th>{Escape(Loc.T("Rep_ColStamp"))}</th></tr></thead><tbody>");
            foreach (var a in ordered)
            {
                sb.Append("<tr>");
                sb.Append($"<td>{a.Index}</td>");
                sb.Append($"<td>{Escape(a.FileName)}</td>");
                sb.Append($"<td class=\"mono\">{Escape(a.Hash)}</td>");
                // An artifact with no token fingerprint gets a red "deferred" cell. Otherwise the
                // cell shows its timestamp and, below it, the TSA URL.
                if (string.IsNullOrEmpty(a.TokenFingerprint))
                {
                    sb.Append("<td class=\"deferred\">" + Escape(Loc.T("Rep_Deferred")) + "</td>");
                }
                else
                {
                    sb.Append($"<td>{FormatUtc(a.TimestampUtc)}<br/><span class=\"mono\">{Escape(a.TsaUrl)}</span></td>");
                }

                sb.Append("</tr>");
            }

            sb.Append("</tbody></table>");
        }

        // The footer takes the current UTC time, so two builds of the same session differ only
        // here.
        sb.Append($"<footer>{Escape(Loc.T("Rep_Footer", FormatUtc(DateTime.UtcNow)))}</footer>");
        sb.Append("</body></html>");
        return sb.ToString();
    }

    private static void AppendMetaRow(StringBuilder sb, string label, string value)
        => sb.Append($"<tr><td>{Escape(label)}</td><td>{Escape(value)}</td></tr>");

    /// <summary>
    /// The result is day/month/year with 24-hour time and a fixed " UTC" suffix. The invariant
    /// culture keeps the separators the same under any UI language. The value is not converted, so
    /// callers must pass UTC times.
    /// </summary>
    private static string FormatUtc(DateTime utc) => utc.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " UTC";

    /// <summary>
    /// The ampersand is replaced first so that entities made by the later replacements are not
    /// escaped again. For example, "a&lt;b" becomes "a&amp;lt;b", not "a&amp;amp;lt;b".
    /// </summary>
    private static string Escape(string text) => text
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;")
        .Replace("\"", "&quot;")
        .Replace("'", "&#39;");
}
