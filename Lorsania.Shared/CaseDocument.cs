namespace Lorsania.Shared;

// Metadata update — title, description, type, and provenance can be corrected without
// re-linking. File, linked date, and linking user are preserved exactly.
public record UpdateCaseDocumentRequest(
    CaseDocumentType Type,
    string?          Title,
    string?          Description,
    string           ProvidedBy);
