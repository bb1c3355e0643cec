// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using Ellavan.AuditCore.Internal;
using Ellavan.AuditCore.NodeSerialization;

namespace Ellavan.AuditCore
{
    public static class ACNodeFactory
    {
        public static IACNode CreateNode() => new ACNode(string.Empty, string.Empty);

        public static IACNode CreateNode(string name) => new ACNode(name, string.Empty);

        public static IACNode CreateNode(string name, string nodeType) => new ACNode(name, nodeType);

        /// <summary>The node behind a handle made by NodeUtils.GetHandle; with takeOwnership the handle is released.</summary>
        public static IACNode MakeNodeWrap(ACNodeHandle handle, bool takeOwnership)
        {
            if (handle == null) throw new ArgumentNullException(nameof(handle));
            var node = handle.Node;
            if (takeOwnership)
                handle.Dispose();
            return node;
        }

        public static IACNodeSerializer MakeSerializer(NodeSerializationFormat format)
        {
            switch (format)
            {
                case NodeSerializationFormat.Binary: return new BinaryNodeSerializer();
                case NodeSerializationFormat.Xml: return new XmlNodeSerializer();
                case NodeSerializationFormat.Json: return new JsonNodeSerializer();
                default: throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        public static IACNodeDeserializer MakeDeserializer(NodeSerializationFormat format)
        {
            switch (format)
            {
                case NodeSerializationFormat.Binary: return new BinaryNodeDeserializer();
                case NodeSerializationFormat.Xml: return new XmlNodeDeserializer();
                default: throw new ArgumentOutOfRangeException(nameof(format), format, "No reader for this format.");
            }
        }
    }
}
