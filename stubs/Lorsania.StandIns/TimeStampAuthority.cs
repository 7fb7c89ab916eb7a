// Stand-in for the RFC 3161 time-stamping authority that the client's TimestampService asks
// (POST /tsr); it is not a real TSA. It signs with a key and certificate made at start.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;

namespace Lorsania.StandIns;

public sealed class TimeStampAuthority
{
    /// <summary>Policy under which the stand-in issues its tokens.</summary>
    public const string PolicyOid = "2.999.3161.1";

    private readonly TimeStampResponseGenerator _generator;
    private long _serial = DateTime.UtcNow.Ticks;

    public TimeStampAuthority()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Lorsania stand-in TSA", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // RFC 3161 2.3: the one extended key usage is timeStamping, and it is critical.
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, critical: true));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

        var signer = DotNetUtilities.FromX509Certificate(certificate);
        var tokens = new TimeStampTokenGenerator(DotNetUtilities.GetRsaKeyPair(rsa).Private, signer, TspAlgorithms.Sha256, PolicyOid);
        // Included in a token only when the request asks for the certificate.
        tokens.SetCertificates(CollectionUtilities.CreateStore(new[] { signer }));
        _generator = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);
    }

    /// <summary>Answers a DER timestamp query with a DER timestamp reply.</summary>
    public byte[] Answer(byte[] query)
    {
        var request = new TimeStampRequest(query);
        var serial = BigInteger.ValueOf(Interlocked.Increment(ref _serial));
        return _generator.Generate(request, serial, DateTime.UtcNow).GetEncoded();
    }
}
