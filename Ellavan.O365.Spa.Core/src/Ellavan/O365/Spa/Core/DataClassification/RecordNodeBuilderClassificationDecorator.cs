/*
 * Extends the standard activity record node building so that records carrying classification
 * results get an extra child node listing their taxonomies. SensitiveActivityRecord is an
 * ActivityRecord with a Taxonomies sequence of number and name pairs. The decorator runs the base
 * builder first and then appends the taxonomy subtree to the node it returned.
 */
namespace Ellavan.O365.Spa.Core.DataClassification
{
    using System;
    using System.Linq;
    using global::Common.Logging;
    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.AuditArchive;

    /// <summary>
    /// Add in taxonomies extension to usual RecordNodeBuilder
    /// </summary>
    public class RecordNodeBuilderClassificationDecorator : RecordNodeBuilder
    {
        private readonly ILog logger;

        public RecordNodeBuilderClassificationDecorator(Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<Ellavan.AuditCore.IACNode> nodeFactory, ILog logger) : base(nodeFactory)
        {
            this.logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }

        protected override IACNode GetActivityRecordNode(IReadOnlyActivityRecord source)
        {
            var node  = base.GetActivityRecordNode(source);

            return AddTaxonomyHeader(source, node);
        }

        /// <summary> Append taxonomies into activity record
        /// taxonomies stored in SensitiveActivityRecord</summary>
        private IACNode AddTaxonomyHeader(IReadOnlyActivityRecord ar, IACNode node)
        {
            SensitiveActivityRecord sensitiveRecord = ar as SensitiveActivityRecord;

            // Records of other types, records without taxonomies and a null base node pass through
            // unchanged, so no empty container node is ever added.
            if (node == null || (sensitiveRecord?.Taxonomies == null || !sensitiveRecord.Taxonomies.Any()))
                return node;

            var classNode = node.AddChild(StringConstants.TextOne);

            // Distinct uses tuple value equality, so a repeated number and name pair is written
            // once; each child gets a fresh GUID name, keeping sibling names unique.
            foreach (var taxonomy in sensitiveRecord.Taxonomies.Distinct())
            {
                var taxN = classNode.AddChild(Guid.NewGuid().ToString(), StringConstants.TextTwo);
                taxN.SetAttribute(StringConstants.TextFour, taxonomy.Item1);
                taxN.SetAttribute(StringConstants.TextThree, taxonomy.Item2);
            };

            logger.Debug("Added new node to processing item record: " + node.ToStringPresentation(true));
            return node;
        }
    }

    public class SensitiveActivityRecord : Ellavan.Spa.Common.Core.AuditArchive.Models.ActivityRecord
    {
        public SensitiveActivityRecord(Guid auditSystem, Ellavan.Spa.Common.Core.IManagedObject managedObject, int action, DateTime time)
            : base(auditSystem, managedObject, action, time)
        {
        }

        public System.Collections.Generic.IEnumerable<System.Tuple<int, string>> Taxonomies { get; set; }
    }
}
