// Written from its caller (120's AuditChangeCreationPolicy): one audited change as the e-mail reports
// list it, with its property changes.
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data.Audit
{
    public class AuditChange
    {
        public string ObjectPath { get; set; }
        public string ObjectUrl { get; set; }
        public string ObjectType { get; set; }
        public AuditChangeType ChangeType { get; set; }
        public DateTime WhenChanged { get; set; }
        public string WhereChanged { get; set; }
        public string Who { get; set; }
        public string Workstation { get; set; }
        public string Mac { get; set; }
        public ICollection<AuditChangeDetail> ChangeDetails { get; } = new List<AuditChangeDetail>();
    }

    public class AuditChangeDetail
    {
        /// <summary>A multi-valued property: NewValue holds the added values, OldValue the removed.</summary>
        public bool IsMultipleValue { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
    }
}
