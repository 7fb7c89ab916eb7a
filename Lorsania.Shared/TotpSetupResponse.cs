/*
 * Immutable record grouping three strings, compared by value across all three.
 */
namespace Lorsania.Shared;

public record TotpSetupResponse(
    string SecretBase32,
    string ProvisioningUri,
    string QrPngDataUri);
