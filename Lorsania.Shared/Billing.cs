/*
 * Records for invoice summaries and for the checkout request and response, with money held as
 * whole cents next to a currency code.
 */
namespace Lorsania.Shared;

public record InvoiceSummary(
    Guid Id,
    string Number,
    DateTime IssuedUtc,
    PaymentProvider Provider,
    InvoiceKind Kind,
    InvoiceStatus Status,
    string Description,
    int NetCents,
    int VatCents,
    int TotalCents,
    string Currency,
    DateTime? PeriodStartUtc,
    DateTime? PeriodEndUtc);

/// <summary>
/// Plan and Interval default to null when the caller leaves them out.
/// </summary>
public record CheckoutRequest(
    InvoiceKind Kind,
    PaymentProvider Provider,
    OrganizationPlan? Plan = null,
    BillingInterval? Interval = null);

public record CheckoutResponse(string Url);
