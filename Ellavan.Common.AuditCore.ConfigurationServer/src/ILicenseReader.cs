/// <summary>
/// Reads license details for one audited system and checks compliance.
/// </summary>
internal interface ILicenseReader
{ Ellavan.Common.AuditCore.ConfigurationServer.ILicenseInfo ReadLicenseInfo(string auditedSystem); bool CheckOutOfCompliance(); }
