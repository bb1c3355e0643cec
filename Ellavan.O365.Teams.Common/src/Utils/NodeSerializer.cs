/*
 * Adapts an AuditCore serializer and deserializer, both made for one NodeSerializationFormat, to
 * INodeSerializer so callers can convert a single IACNode to and from bytes.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Linq;

namespace Ellavan.O365.Teams.Common.Utils
{
    public class NodeSerializer : INodeSerializer
    {
        private readonly IACNodeDeserializer _deserializer;
        private readonly IACNodeSerializer _serializer;

        public NodeSerializer(NodeSerializationFormat serializationFormat)
        {
            _deserializer = ACNodeFactory.MakeDeserializer(serializationFormat);
            _serializer = ACNodeFactory.MakeSerializer(serializationFormat);
        }


        public void Dispose()
        {
            _deserializer.Dispose();
        }

        public IACNode Deserialize(byte[] buffer)
        {
            var nodes = _deserializer.DeserializeAll(buffer, NodeDeSerializationOpts.None);

            // Exactly one node is accepted. With zero or several, every deserialized node is
            // disposed before throwing, so none is left undisposed.
            if (nodes.Count == 1)
            {
                return nodes.First();
            }

            foreach (var node in nodes)
            {
                node.Dispose();
            }

            throw new InvalidOperationException("Can't deserialize");
        }

        public byte[] Serialize(IACNode node)
        {
            // Context properties are encrypted on output, and the byte array comes from GetData on
            // the serializer's result.
            return _serializer.Serialize(node, NodeSerializationOpts.EncryptContextProperties, true).GetData();
        }
    }
}
