/*
 * Records used to create a website monitor, read its summary, and toggle it active.
 */
namespace Lorsania.Shared;

/// <summary>
/// Both timing fields are nullable and nothing here ties them to Trigger; NotifyEmails may be
/// omitted.
/// </summary>
public record CreateWebsiteMonitorRequest(
    Guid Id,
    string Url,
    WebsiteMonitorTrigger Trigger,
    DateTime? ScheduledUtc,
    int? IntervalMinutes,
    string? NotifyEmails = null);

public record WebsiteMonitorSummary(
    Guid Id,
    Guid CaseId,
    string Url,
    WebsiteMonitorTrigger Trigger,
    DateTime? ScheduledUtc,
    int? IntervalMinutes,
    DateTime? LastCheckedUtc,
    bool IsActive,
    DateTime CreatedUtc,
    int CaptureCount,
    string? NotifyEmails);

public record SetWebsiteMonitorActiveRequest(bool IsActive);
