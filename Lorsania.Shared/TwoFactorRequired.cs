/*
 * Wraps a LoginChallenge; record equality also compares that nested challenge by value.
 */
namespace Lorsania.Shared;

public record TwoFactorRequired(
    string Error,
    string Code,
    LoginChallenge Challenge
);
