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

    /// <summary>Gives a new T on every call (120's node factories of archive records).</summary>
    public interface ICreationPolicy<out T>
    {
        T Create();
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
        readonly ICreationPolicy<IACNode> nodeFactory;

        public ActivityRecordNodeBuilder()
            : this(new NodeFactory())
        {
        }

        public ActivityRecordNodeBuilder(ICreationPolicy<IACNode> nodeFactory)
        {
            this.nodeFactory = nodeFactory ?? throw new ArgumentNullException(nameof(nodeFactory));
        }

        /// <summary>The product's (sub-product) code the record is stamped with.</summary>
        public int ProductId { get; set; }

        public DateTime NodeTime { get; set; }

        public IReadOnlyActivityRecord ActivityRecord { get; set; }

        /// <summary>
        /// The node of ActivityRecord stamped with NodeTime and ProductId (120's SharePoint Online
        /// records), built by GetActivityRecordNode; the caller disposes it.
        /// </summary>
        public IACNode Create() => Build(ActivityRecord);

        /// <summary>The node of the record (null for no record); the caller disposes it.</summary>
        public IACNode Build(IReadOnlyActivityRecord source)
        {
            return source == null ? null : GetActivityRecordNode(source);
        }

        protected virtual IACNode GetActivityRecordNode(IReadOnlyActivityRecord source)
        {
            // The full record (who, where, what, details), as the archive's own builder writes it.
            var node = new Ellavan.Common.AuditCore.AuditArchive.ActivityRecordNodeBuilder(nodeFactory as NodeFactory ?? new NodeFactory())
            {
                NodeTime = NodeTime,
                ActivityRecord = source
            }.Create();
            node.SetAttribute("ProductId", ProductId);
            return node;
        }
    }
}
