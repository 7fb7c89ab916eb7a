namespace Lorsania.Shared;

/// <summary>
/// Multipart field names for case document uploads. The
/// <see cref="File"/> field carries the document bytes; everything else is a
/// plain string field carrying the entered metadata. Kept snake_case
/// (mirrors <see cref="MultipartFieldNames"/>) so the wire format stays stable
/// even if member names are ever renamed.
/// </summary>
public static class CaseDocumentFields
{
    /// <summary>
    /// This is the only binary part. Every other field is a plain string, and these values must
    /// match on both sides.
    /// </summary>
    public const string File = "file";
    public const string Type = "type";
    public const string Title = "title";
    public const string Description = "description";
    public const string ProvidedBy = "provided_by";
}

/// <summary>Kind of a case document.</summary>
public enum CaseDocumentType
{
    /// <summary>
    /// With no explicit values, ProvidedArtifact is 0 and is what default(CaseDocumentType) yields.
    /// </summary>
    ProvidedArtifact,
    Budget,
    Nda,
    Consent,
    Other,
}

/// <summary>Role of a person linked to a case.</summary>
public enum CasePartyRole
{
    /// <summary>
    /// Requester is 0, so an unset CasePartyRole reads as Requester.
    /// </summary>
    Requester,
    Lawyer,
    Notary,
}
