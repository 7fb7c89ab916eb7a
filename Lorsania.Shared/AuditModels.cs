/*
 * Immutable records carry the login exchange: credentials in, and a token with its expiry and user
 * summary back. They also carry audit rows and a paged list of those rows.
 */
using System;
using System.Collections.Generic;

namespace Lorsania.Shared;

public record LoginRequest(string Email, string Password);
public record LoginResponse(string AccessToken, DateTime ExpiresUtc, UserSummary User);

/// <summary>Audit row with the request context attached.</summary>
public record AuditEntry(
    Guid Id, DateTime OccurredUtc,
    string Kind,
    string Source,
    string Action, string EntityType,
    Guid? EntityId, string? EntityName, string Summary, string? Changes,
    string? UserName, string? UserEmail,
    string? IpAddress, string? Host, string? City, string? Country,
    string? UserAgent, string? Referer, string? AcceptLanguage,
    bool Success,
    string? ContactName,
    Guid? CaseId = null, Guid? SessionId = null, Guid? ArtifactId = null
);
/// <summary>
/// Record equality compares Items by reference, so two pages holding equal entries are still
/// unequal.
/// </summary>
public record AuditPage(List<AuditEntry> Items, int Total, int Page, int PageSize);
