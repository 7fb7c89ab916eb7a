using System;

namespace Lorsania.Shared;

/// <summary>
/// Access-log entry exposed read-only for forensic reports.
/// </summary>
public record AccessLogSummary(
    Guid Id,
    DateTime OccurredUtc,
    string Type,
    Guid? SessionId,
    Guid? ArtifactId,
    string IpAddress,
    string UserName,
    string? UserAgent = null,
    string? Host = null,
    string? City = null,
    string? Country = null,
    string? ContactName = null);
