using System;
using System.Collections.Generic;

namespace Lorsania.Shared;

#region Case Portal

/// <summary>
/// UI-ready case detail for the private verification portal:
/// organization, case name, and all sessions with their artifact records.
/// </summary>
public record CaseVerificationDetail(
    string OrganizationName,
    string CaseName,
    List<SessionWithArtifacts> Sessions);

/// <summary>
/// Location detail for a session: IP-based geo fields and device position,
/// each optional.
/// </summary>
public record SessionLocationDetail(
    string? ClientIpAddress,
    string? Host,
    string? City,
    string? Country,
    double? DeviceLatitude,
    double? DeviceLongitude,
    double? DeviceAccuracyMeters,
    bool MapAvailable);

/// <summary>
/// Low-access portal exchange result after identifier plus TOTP verification.
/// </summary>
public record PrivateVerificationAccessResponse(
    string AccessToken,
    DateTime ExpiresUtc);

/// <summary>
/// Private verification portal access request: identifier plus TOTP code.
/// </summary>
public record PrivateVerificationAccessRequest(
    string Identifier,
    string TotpCode);

/// <summary>
/// Portal storage usage view.
/// </summary>
public record StorageUsage(
    long TotalBytes,
    long SessionVideoBytes,
    long OtherBytes,
    int ArtifactCount,
    int MissingFileCount,
    List<StorageUsageByCase> ByCase);

/// <summary>
/// One row of StorageUsage.ByCase, giving the byte and artifact counts for a single case. CaseName
/// is carried next to CaseId so the row can be displayed as it stands. The shapes do not check that
/// these rows add up to the totals on StorageUsage.
/// </summary>
public record StorageUsageByCase(
    Guid CaseId,
    string CaseName,
    long Bytes,
    int ArtifactCount);

#endregion
