/*
 * Records for listing, editing and previewing platform templates, where each view carries the
 * default subject and body alongside the current ones.
 */
namespace Lorsania.Shared;

public record PlatformTemplateView(string Key, string Name, string? Description, string[] Variables, string? Subject, string Body, bool IsCustomized, string? DefaultSubject, string DefaultBody);

public record UpdatePlatformTemplateRequest(string? Subject, string Body);

public record TemplatePreview(string? Subject, string Body);

public record DocumentTemplateInfo(bool Exists, string? FileName, DateTime? UploadedUtc);
