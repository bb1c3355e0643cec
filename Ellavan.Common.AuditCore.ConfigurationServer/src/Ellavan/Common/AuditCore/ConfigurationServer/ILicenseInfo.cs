/*
 * Read-only license details; the dates and count are nullable, so absent values read as null.
 */
using System;
namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    public interface ILicenseInfo
    {
        string CompanyName { get; } DateTime? ExpirationDate { get; } int? LicenseCount { get; } DateTime? MaintenanceExpirationDate { get; } string Type { get; }
    }
}
