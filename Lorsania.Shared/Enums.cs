/*
 * Declares small option sets for plans, two-factor methods, timestamp providers, party types,
 * retention, payments, leads, user roles and monitor triggers; each first member is the zero
 * default.
 */
namespace Lorsania.Shared;

public enum OrganizationPlan { None, Demo, Expert, Firm, Enterprise }
public enum TwoFactorMethod { None, Totp, Email }
public enum TimestampProvider { Standard, Qualified, Safelayer }
public enum PartyType { Company, Individual }
public enum RetentionMode { Worm, Compliance }
public enum PaymentProvider { Manual, Stripe, PayPal }
public enum LeadStatus { New, Contacted, Discarded }
public enum UserRole { Administrator, Technician }
public enum WebsiteMonitorTrigger { Scheduled, Recurring, OnChange, Manual }
