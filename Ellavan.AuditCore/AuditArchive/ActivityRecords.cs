// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its
// callers (141 Spa.Common.Core): the activity record model and its node builder.
using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    /// <summary>One audited activity, as read by the node builder.</summary>
    public interface IReadOnlyActivityRecord
    {
        Guid AuditSystem { get; }

        Guid ManagedObject { get; }

        string ManagedObjectName { get; }

        int Action { get; }

        DateTime Time { get; }
    }
}

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public partial class ActivityRecord : IReadOnlyActivityRecord
    {
        public ActivityRecord(Guid auditSystem, Guid managedObject, int action, DateTime time)
        {
            AuditSystem = auditSystem;
            ManagedObject = managedObject;
            Action = action;
            Time = time;
        }

        public Guid AuditSystem { get; set; }

        public Guid ManagedObject { get; set; }

        public string ManagedObjectName { get; set; }

        public int Action { get; set; }

        public DateTime Time { get; set; }
    }
}

namespace Ellavan.Common.AuditCore.AuditArchive.Membership
{
    /// <summary>Builds the record node that the audit archive writer stores.</summary>
    public class ActivityRecordNodeBuilder
    {
        /// <summary>The node of the record (null for no record); the caller disposes it.</summary>
        public IACNode Build(IReadOnlyActivityRecord source)
        {
            return source == null ? null : GetActivityRecordNode(source);
        }

        protected virtual IACNode GetActivityRecordNode(IReadOnlyActivityRecord source)
        {
            var node = ACNodeFactory.CreateNode("ActivityRecord");
            node.SetAttribute("AuditSystem", source.AuditSystem);
            node.SetAttribute("ManagedObject", source.ManagedObject);
            if (source.ManagedObjectName != null)
                node.SetAttribute("ManagedObjectName", source.ManagedObjectName);
            node.SetAttribute("Action", source.Action);
            node.SetAttribute("Time", source.Time.ToUniversalTime().ToString("o"));
            return node;
        }
    }
}
