namespace Lorsania.Shared;

/// <summary>
/// Numeric values are explicit so the wire and stored form stays fixed; reordering or inserting
/// members would change what existing values mean.
/// </summary>
public enum CaseDocumentType
{
    Financial     = 0,
    Medical       = 1,
    Employment    = 2,
    Communication = 3,
    CourtRelated  = 4,
    Other         = 5,
}

/// <summary>
/// Index is carried as given; nothing here ties it to list position.
/// </summary>
public record CaseDocumentSummary(
    int             Index,
    Guid            FileId,
    CaseDocumentType Type,
    string?         Title,
    string?         Description,
    string          ProvidedBy,
    DateTime        LinkedUtc,
    Guid            LinkedByUserId);

// Metadata update — title, description, type, and provenance can be corrected without
// re-linking. File, linked date, and linking user are preserved exactly.
public record UpdateCaseDocumentRequest(
    CaseDocumentType Type,
    string?          Title,
    string?          Description,
    string           ProvidedBy);
