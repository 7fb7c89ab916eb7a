/*
 * Single-string record; unlike TwoFactorVerifyRequest, it carries no challenge Guid.
 */
namespace Lorsania.Shared;

public record TwoFactorCodeRequest(string Code);
