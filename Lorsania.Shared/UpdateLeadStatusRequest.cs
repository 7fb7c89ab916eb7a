using System.ComponentModel.DataAnnotations;
namespace Lorsania.Shared;
/// <summary>Patch-status body (platform-operator only).</summary>
public record UpdateLeadStatusRequest(LeadStatus Status);
