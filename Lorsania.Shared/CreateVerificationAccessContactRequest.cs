/*
 * Carries a required name and an optional phone and email for a new verification access contact.
 */
namespace Lorsania.Shared;

public record CreateVerificationAccessContactRequest(
    string Name,
    string? Phone,
    string? Email);
