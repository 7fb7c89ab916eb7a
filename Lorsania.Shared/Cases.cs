/*
 * Declares two immutable positional records for case data: one holds what a caller supplies to
 * create a case, the other a fuller case view that adds organization, audit names, modification
 * time, a verification token and visibility flags.
 */
using System;

namespace Lorsania.Shared;

/// <summary>
/// Only the first five values are required; omitted ones default to null, with retention defaulting
/// to Worm and timestamping to Standard.
/// </summary>
public record CreateCaseRequest(Guid Id, string Name, string? Description, Guid? ResponsibleUserId, DateTime CreatedUtc, Guid? CaseTypeId = null, string? QuestionsRaised = null, string? InformationProvided = null, string? Background = null, string? ExpertiseObjective = null, string? ActionsToPerform = null, string? Conclusions = null, RetentionMode RetentionMode = RetentionMode.Worm, TimestampProvider TimestampProvider = TimestampProvider.Standard);
/// <summary>
/// ResponsibleUserId is required here though nullable at creation; public verification and artifact
/// download default on, and web monitoring defaults off.
/// </summary>
public record CaseSummary(Guid Id, Guid OrganizationId, Guid ResponsibleUserId, string Name, string? Description, DateTime CreatedUtc, Guid? CaseTypeId, string? QuestionsRaised, string? InformationProvided, string? Background, string? ExpertiseObjective, string? ActionsToPerform, DateTime ModifiedUtc, string? CreatedByName, string? ModifiedByName, Guid VerificationToken, string? Conclusions, bool VerificationIsPublic = true, bool ArtifactsDownloadable = true, bool WebMonitoringEnabled = false, RetentionMode RetentionMode = RetentionMode.Worm, TimestampProvider TimestampProvider = TimestampProvider.Standard);
