/*
 * Holds a method and email string, without any challenge Guid or expiry.
 */
namespace Lorsania.Shared;

public record TwoFactorStatus(
    TwoFactorMethod Method,
    string MaskedEmail
);
