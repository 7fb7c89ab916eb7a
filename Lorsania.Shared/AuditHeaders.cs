/*
 * Holds the header-name strings for audit context: source, client IP, client user agent and a
 * read-skip flag.
 */
namespace Lorsania.Shared;

public static class AuditHeaders
{
    public const string Source = "X-Lorsania-Source";
    public const string ClientIp = "X-Lorsania-Client-Ip";
    public const string ClientUserAgent = "X-Lorsania-Client-UA";
    public const string SkipRead = "X-Lorsania-Audit-Skip-Read";
}
