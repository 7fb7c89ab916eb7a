/*
 * Start record matches LoginChallenge minus Method; confirm record pairs a ChallengeId with a
 * code.
 */
namespace Lorsania.Shared;

public record TwoFactorEmailStartResponse(Guid ChallengeId, DateTime ExpiresUtc, string MaskedEmail);

public record TwoFactorEmailConfirmRequest(Guid ChallengeId, string Code);
