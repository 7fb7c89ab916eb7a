/*
 * Two billing intervals; Monthly is zero, so it is the enum's default value.
 */
namespace Lorsania.Shared;

public enum BillingInterval { Monthly, Annual }
