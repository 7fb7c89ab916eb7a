/*
 * Positional record holding a challenge Guid, a TwoFactorMethod, expiry and email string; DateTime
 * doesn't enforce UTC.
 */
namespace Lorsania.Shared;

public record LoginChallenge(
    Guid ChallengeId,
    TwoFactorMethod Method,
    DateTime ExpiresUtc,
    string MaskedEmail
);
