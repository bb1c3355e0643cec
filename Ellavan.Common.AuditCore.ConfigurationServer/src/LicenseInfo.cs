/*
 * Holds license fields in memory, with no parsing, validation or storage: each setter overwrites
 * one field and the matching getter returns it. Until a setter runs, every field is null, so a new
 * instance reports no company, dates, count or type.
 */
using System;
using Ellavan.Common.AuditCore.ConfigurationServer;

internal sealed class LicenseInfo : ILicenseInfo
{
    private string companyName;
    private DateTime? expirationDate;
    private int? licenseCount;
    private DateTime? maintenanceExpirationDate;
    private string type;

    public string CompanyName => companyName;
    public void SetCompanyName(string value) => companyName = value;
    public DateTime? ExpirationDate => expirationDate;
    public void SetExpirationDate(DateTime? value) => expirationDate = value;
    public int? LicenseCount => licenseCount;
    public void SetLicenseCount(int? value) => licenseCount = value;
    public DateTime? MaintenanceExpirationDate => maintenanceExpirationDate;
    public void SetMaintenanceExpirationDate(DateTime? value) => maintenanceExpirationDate = value;
    public string Type => type;
    public void SetType(string value) => type = value;
}
