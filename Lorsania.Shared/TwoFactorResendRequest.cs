/*
 * Carries only a ChallengeId, with no code or method.
 */
namespace Lorsania.Shared;

public record TwoFactorResendRequest(Guid ChallengeId);
