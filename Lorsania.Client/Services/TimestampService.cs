using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace Lorsania.Client.Services;

/// <summary>
/// Respuesta del servicio TSA RFC 3161 (timestamping).
/// </summary>
public record TimestampResult(
    DateTime TimestampUtc,
    string TokenFingerprint,
    string PolicyId,
    string TsaUrl,
    byte[] RawToken); // .tsr binary

/// <summary>
/// Cliente TSA público RFC 3161. Envía SHA-256 del archivo al TSA,
/// recibe token firmado con TSTInfo embebido.
/// TSA por defecto: FreeTSA.org.
/// </summary>
public class TimestampService
{
    private const string DefaultTsaUrl = "https://freetsa.org/tsr";

    private readonly HttpClient _http;
    private readonly string _tsaUrl;

    public TimestampService(string? tsaUrl = null)
    {
        _tsaUrl = tsaUrl ?? DefaultTsaUrl;
        _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
    }

    /// <summary>
    /// Envía el hash al TSA y parsea la respuesta.
    /// Retorna resultado con sello de tiempo, huella del token y datos del TSTInfo.
    /// </summary>
    public async Task<TimestampResult> GetTimestampAsync(string hexHash)
    {
        // Throws FormatException when hexHash has odd length or non-hex characters; CreateFromHash
        // then expects exactly 32 bytes for SHA-256.
        var hashBytes = Convert.FromHexString(hexHash);
        // Asking for signer certificates makes the token carry the TSA certificate, so the stored
        // .tsr can be checked without fetching it separately.
        var request = Rfc3161TimestampRequest.CreateFromHash(
            hashBytes,
            HashAlgorithmName.SHA256,
            requestSignerCertificates: true);
        var requestBytes = request.Encode();

        using var content = new ByteArrayContent(requestBytes);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");

        // A hung TSA fails here after the 30-second client timeout rather than blocking capture
        // indefinitely.
        var response = await _http.PostAsync(_tsaUrl, content);
        response.EnsureSuccessStatusCode();

        var responseBytes = await response.Content.ReadAsByteArrayAsync();

        // Parsear la respuesta del TSA
        var tsToken = request.ProcessResponse(
            responseBytes,
            out _);

        // SHA-256 del token completo (.tsr)
        var tokenHash = SHA256.HashData(responseBytes);
        // The fingerprint covers the whole response bytes, status wrapper included, so it matches
        // the saved RawToken file rather than the bare token.
        var tokenFingerprint = Convert.ToHexString(tokenHash).ToLowerInvariant();

        return new TimestampResult(
            TimestampUtc: tsToken.TokenInfo.Timestamp.UtcDateTime,
            TokenFingerprint: tokenFingerprint,
            PolicyId: tsToken.TokenInfo.PolicyId.Value ?? tsToken.TokenInfo.PolicyId.FriendlyName ?? "unknown",
            TsaUrl: _tsaUrl,
            RawToken: responseBytes
        );
    }
}
