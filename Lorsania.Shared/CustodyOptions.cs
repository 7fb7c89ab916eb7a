namespace Lorsania.Shared;

/// <summary>Opciones de la cadena de custodia: qué funciones están operativas.</summary>
public record CustodyOptions(bool ComplianceAvailable, bool QualifiedTimestampAvailable);
