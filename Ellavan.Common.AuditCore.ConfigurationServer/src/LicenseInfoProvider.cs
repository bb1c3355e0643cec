/*
 * Reads license details for one product, and a compliance flag, from the children of a
 * configuration node. ReadLicenseInfo returns fields copied from the first child whose identifier
 * attribute equals the product ID as a GUID, and CheckOutOfCompliance scans the children for a
 * false boolean flag, disposing each child it visits.
 */
using System; using System.Reflection;  
using System.Collections.Concurrent; using System.IO;  
using System.Collections.Generic;  
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

internal sealed class LicenseInfoProvider : ILicenseReader
{
    private readonly IACNode _node;

    public LicenseInfoProvider(IACNode node)
    {
        _node = node ?? throw new ArgumentNullException(nameof(node));
    }

    public ILicenseInfo ReadLicenseInfo(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            throw new ArgumentException(nameof(productId));
        }

        // Comparing parsed GUIDs lets the braced and bare forms of one ID match, and a malformed
        // productId throws here before any child is read.
        var productIdValue = new Guid(productId);
        foreach (var child in _node.GetChildrenDict())
        {
            // The wrapper is disposed on every exit from the body, including the return of a
            // match.
            using (var licenseNode = new AttributeLicenseInfo(child.Value))
            {
                var attr = child.Value.CheckAttribute(LicenseKeys.LicenseAttributes.AttributeNames.SettingKeyAu);
                if (attr == null) continue;
                var licenseId = new Guid(attr.GetString());
                if (!licenseId.Equals(productIdValue)) continue;
                var info = new LicenseInfo();
                info.SetCompanyName(licenseNode.CompanyName);
                info.SetExpirationDate(licenseNode.ExpirationDate);
                info.SetLicenseCount(licenseNode.LicenseCount);
                info.SetMaintenanceExpirationDate(licenseNode.MaintenanceExpirationDate);
                info.SetType(licenseNode.Type);
                return info;
            }
        }

        // Reached when there are no children or none carries a matching identifier.
        throw new KeyNotFoundException("The application with ID = " + productId + "was not found");
    }

    public bool CheckOutOfCompliance()
    {
        foreach (var child in _node.GetChildrenDict())
        {
            var licenseNode = child.Value;
            try
            {
                var attr = licenseNode.CheckAttribute(LicenseKeys.LicenseAttributes.AttributeNames.SettingKeyAx);
                if (attr == null) continue;
                // Children without the flag are skipped, so false comes back unless some child has
                // the flag set to false.
                if (!attr.GetBool())
                {
                    return true;
                }
            }
            finally
            {
                if (licenseNode != null)
                {
                    ((IDisposable)licenseNode).Dispose();
                }
            }
        }
        return false;
    }
}
