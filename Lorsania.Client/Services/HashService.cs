/*
 * Computes SHA-256 digests as 64-character lowercase hex strings, either by streaming a file
 * asynchronously or from an in-memory byte array.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Lorsania.Client.Services;

public class HashService {
    public async Task<string> ComputeSha256Async(string filePath) {
        // FileShare.Read lets other readers open the file but blocks writers while it is being
        // hashed.
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
        var hashBytes = await SHA256.HashDataAsync(stream);
        return Convert.ToHexString(hashBytes).ToLowerInvariant();
    }

    public static string ComputeSha256(byte[] data) =>
        Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
}
