/*
 * Adds debug tracing around single-node storage and single-argument path lookups of a wrapped
 * configuration server. Each traced call writes what it is about to do before delegating, and
 * lookups also write the retrieved node afterwards. Every other overload, including the maxDepth,
 * collection and group forms, is inherited from ConfigServerWrapper and passes through without
 * tracing.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Tracer;
using System.Text;
namespace Ellavan.Common.Sit.ConfigServer.Decorators
{
    public class ConfigServerLoggingDecorator : ConfigServerWrapper
    {
        private readonly ITracer tracer;
        public ConfigServerLoggingDecorator(IConfigServer configServer, ITracer tracer) : base(configServer)
        {
            this.tracer = tracer;
        }
        public override void Store(IACNode node, EnumStoreMode mode)
        {
            // The message is built before delegating, so it is written even if the store then
            // fails; a null node throws here, before the wrapped server sees the call.
            tracer.Debug(new StringBuilder().Append(String.Format("Storing node ({0}):", mode)).Append(node.Path).AppendLine(" with content:").Append(node.ToStringPresentation(true)).ToString());
            base.Store(node, mode);
        }
        public override IACNode RetrieveByPath(string path)
        {
            tracer.Debug("Retrieving node by path: " + path + " ...");
            IACNode nodeByPath = base.RetrieveByPath(path);
            // After a null result only the earlier "Retrieving" line is written, so a missing node
            // leaves no second trace entry.
            if (nodeByPath != null)
            {
                // The node is appended twice: once through its own ToString and once through
                // ToStringPresentation(true) on a following line.
                tracer.Debug(new StringBuilder().Append("Retrieved node " + nodeByPath.Path + " with content:").Append(nodeByPath).AppendLine(" (string presentation):").AppendLine(nodeByPath.ToStringPresentation(true)).ToString());
            }
            return nodeByPath;
        }
        public override IACNode RetrieveByPathIfExists(string path)
        {
            tracer.Debug("Retrieving node by path: " + path + " ...");
            IACNode nodeByPath = base.RetrieveByPathIfExists(path);
            if (nodeByPath != null)
            {
                tracer.Debug(new StringBuilder().Append("Retrieved node " + nodeByPath.Path + " with content:").Append(nodeByPath).AppendLine(" (string presentation):").AppendLine(nodeByPath.ToStringPresentation(true)).ToString());
            }
            return nodeByPath;
        }
    }
}
