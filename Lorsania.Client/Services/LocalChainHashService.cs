using System.Security.Cryptography;
using System.Text;

namespace Lorsania.Client.Services;

/// <summary>
/// Computes the offline equivalent of the server-side ChainedHash:
/// SHA256( previousChainHash + artifactHash ), lowercase hex.
/// No TSA is involved — nothing signs this, purely a local integrity link.
/// Keeping this in its own tiny class makes the chaining logic easy to reuse and
/// unit-test independently of any UI state.
/// </summary>
public static class LocalChainHashService
{
    /// <summary>
    /// The chain input is the plain string concatenation of both hex values, so the order matters:
    /// swapping previous and artifactHash yields a different link.
    /// </summary>
    public static string ComputeNext(string previous, string artifactHash)
    {
        // An empty previous hashes artifactHash alone.
        var combined = Encoding.UTF8.GetBytes(previous + artifactHash);
        return Convert.ToHexString(SHA256.HashData(combined)).ToLowerInvariant();
    }
}
