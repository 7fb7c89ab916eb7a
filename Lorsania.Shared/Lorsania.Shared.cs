using System;
using System.Collections.Generic;

namespace Lorsania.Shared
{
    // Admin-side: change an org's subscription. PaidThrough sets the current period; Plan/Interval
    // pick a billed plan (recurring, e.g. paying Premium yearly); DemoExpires opens a free demo
    // window. null/absent field = leave unchanged.
    public record SetSubscriptionRequest(DateTime? PaidThroughUtc, OrganizationPlan? Plan = null,
                                         BillingInterval? Interval = null, DateTime? DemoExpiresUtc = null);

    /// <summary>Admin-side: set how long an organization's demo (trial) period lasts.</summary>
    public record SetDemoExpiryRequest(DateTime DemoExpiresUtc);

    // One plan the customer may buy, with its recurring price (cents).
    public record PlanOffer(OrganizationPlan Plan, string Name, int MonthlyBilledAnnuallyCents, int MonthlyBilledMonthlyCents);

    // An organization's current billing standing: its plan and interval, whether it is active, a
    // status text, the paid-through and demo-expiry dates, remaining case credits, payment setup,
    // single-case price, VAT rate and the plans on offer.
    // Usage is transparency info (counts vs caps + storage vs quota) for the org-admin view (null otherwise).
    public record OrganizationBilling(OrganizationPlan Plan, BillingInterval? Interval, bool Active, string Status,
                                      DateTime? PaidThroughUtc, DateTime? DemoExpiresUtc, int CaseCredits,
                                      bool PaymentsConfigured, int SingleCaseCents, int VatPercent,
                                      List<PlanOffer> Offers, UsageLimits? Usage = null);

    /// <summary>Transparency: how close an organization is to its plan caps (so it isn't surprised when approaching one).</summary>
    public record UsageLimits(int UsersUsed, int UsersLimit, int SessionsThisMonth, int SessionsLimit,
                              long StorageUsedBytes, long StorageLimitBytes);
}
