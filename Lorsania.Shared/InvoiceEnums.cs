/*
 * Declares an invoice's outcome status and whether it bills a subscription or a case.
 */
namespace Lorsania.Shared;

public enum InvoiceStatus { Paid, Failed, Refunded }
public enum InvoiceKind { Subscription, Case }
