/*
 * Records describing platform settings, a request to change or reset them by key, and a test-email
 * recipient.
 */
namespace Lorsania.Shared;

public record PlatformSettingView(string Key, string Group, string Label, string Type, string? Help, string[]? Options, string? Value, bool HasValue, string Effective);

public record UpdatePlatformSettingsRequest(Dictionary<string, string> Values, List<string>? Reset = null);

public record TestEmailRequest(string To);
