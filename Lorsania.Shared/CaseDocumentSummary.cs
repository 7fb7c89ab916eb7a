/*
 * Describes one case document: its type, title, file name, size, content type, and who created and
 * last modified it, and when.
 */
namespace Lorsania.Shared;

public record CaseDocumentSummary(
    Guid Id,
    Guid CaseId,
    CaseDocumentType Type,
    string Title,
    string? Description,
    string ProvidedBy,
    string FileName,
    string? ContentType,
    long SizeBytes,
    string Sha256,
    DateTime CreatedUtc,
    string CreatedByName,
    DateTime ModifiedUtc,
    string ModifiedByName);
