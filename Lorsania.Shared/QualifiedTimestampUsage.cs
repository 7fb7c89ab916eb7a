/*
 * Counts qualified timestamp use for one year and month, broken down by case.
 */
namespace Lorsania.Shared;

public record QualifiedTimestampUsage(
    int Year,
    int Month,
    int Count,
    List<QualifiedTimestampUsageByCase> ByCase);

public record QualifiedTimestampUsageByCase(
    Guid CaseId,
    string CaseName,
    int Count);
