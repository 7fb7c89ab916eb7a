/*
 * Same shape as TwoFactorEmailConfirmRequest, but record equality keeps the two types unequal.
 */
namespace Lorsania.Shared;

public record TwoFactorVerifyRequest(
    Guid ChallengeId,
    string Code
);
