// Written from its callers (147 SitCollector, StatisticsCollector; 171 ConfigurationService,
// ConfigurationSynchronizer; 172 ConfigurationServiceClient): the farm objects chosen for audit, which the
// instance's configuration contract carries (under the one namespace all their callers import).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>A farm object chosen for (or left out of) audit, by kind and url, and what of it is audited.</summary>
    public class CustomAuditItem
    {
        public Ellavan.SharePoint.Audit.Services.Interfaces.SharePointObjectType ObjectType { get; set; }

        public string Url { get; set; }

        public Ellavan.SharePoint.Audit.Services.Interfaces.SharePointAuditType AuditType { get; set; }

        public CustomAuditItem Clone()
        {
            return (CustomAuditItem)MemberwiseClone();
        }

        /// <summary>Items of the same kind, url (any case) and audit type are equal (they are kept in sets).</summary>
        public override bool Equals(object obj)
        {
            return obj is CustomAuditItem other && other.ObjectType == ObjectType && other.AuditType == AuditType
                && string.Equals(other.Url, Url, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Url ?? string.Empty).ToUpperInvariant().GetHashCode() ^ (int)ObjectType;
        }
    }

    public class CustomAuditItems
    {
        public CustomAuditItems()
        {
        }

        public CustomAuditItems(CustomAuditItems other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            Items = other.Items.Select(_ => _.Clone()).ToList();
        }

        public List<CustomAuditItem> Items { get; set; } = new List<CustomAuditItem>();

        public CustomAuditItems Clone()
        {
            return new CustomAuditItems(this);
        }
    }
}
