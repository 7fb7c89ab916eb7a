using System.ComponentModel.DataAnnotations;

namespace Lorsania.Shared;

/// <summary>
/// Payload for POST /api/platform/organizations.
/// IsPlatformOperator is only honoured when the caller is already a platform operator —
/// the endpoint checks this before inserting the row. Tenant callers must pass false
/// (or omit the field; it defaults to false). Never pass true from client-side code
/// running as a tenant member.
/// </summary>
public record CreateOrganizationRequest(
    Guid Id,
    string Name,
    DateTime CreatedUtc,
    bool IsPlatformOperator = false,
    // Initial plan. Default Demo so legacy callers creating an org keep getting a
    // trial. The billing-start path will overwrite this to Premium when the
    // operator records a payment; this row is just the seed.
    OrganizationPlan Plan = OrganizationPlan.Demo,
    DateTime? DemoExpiresUtc = null);

/// <summary>
/// One row of GET /api/platform/organizations.
///
/// Profile fields (TaxId etc.) are surfaced too — nullable strings so legacy orgs
/// without the row set read as null. UI shows them in the detail panel; inline
/// edit POSTs the same row back.
///
/// Audit fields (CreatedUtc, ModifiedUtc, Created/ModifiedByName) are surfaced
/// read-only — UI shows them as small help text under each label, never as
/// editable inputs.
///
/// PericialTemplateOriginalFileName + PericialTemplateUploadedUtc surface the
/// "current peritaje template" pill without a second round-trip to
/// GET /api/cases/templates. Bytes themselves are NOT included — fetch via the
/// download endpoint when needed.
/// </summary>
public record OrganizationSummary(
    Guid Id,
    string Name,
    DateTime CreatedUtc,
    bool IsPlatformOperator,
    string? TaxId,
    string? Address,
    string? City,
    string? Province,
    string? Phone,
    string? Email,
    string? Website,
    string? ContactPerson,
    string? Notes,
    DateTime ModifiedUtc,
    string? CreatedByName,
    string? ModifiedByName,
    string? PericialTemplateOriginalFileName,
    DateTime? PericialTemplateUploadedUtc,
    // Billing state. Nulls are intentional — orgs that predate billing land with
    // everything null.
    DateTime? PaidThroughUtc = null,
    OrganizationPlan Plan = OrganizationPlan.None,
    BillingInterval? Interval = null,
    DateTime? DemoExpiresUtc = null,
    int CaseCredits = 0,
    // True when the org's plan still grants its feature gates (Premium/Platinum
    // paid through, Free always, Demo within its trial window).
    bool PlanActive = false,
    // Drives the admin list's "Logo" column — Yes when there are bytes, No otherwise.
    // Bytes themselves are NOT included; admin UI only needs the bool + a timestamp.
    DateTime? LogoUpdatedUtc = null);
