/*
 * Property bag holding an audit system id, product id, managed object name and id, and audit item
 * value and type.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    public class Session
    {
        public Guid AuditSystem { get; set; }

        public int ProductId { get; set; }

        public string ManagedObjectName { get; set; }

        public Guid ManagedObject { get; set; }

        public string AuditItemValue { get; set; }

        public string AuditItemType { get; set; }
    }
}
