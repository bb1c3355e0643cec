// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
namespace Ellavan.AuditCore.ConfigServer
{
    /// <summary>Nodes as bytes (the binary node format), for the store file, the journal and the broker.</summary>
    internal static class NodeCodec
    {
        internal static byte[] ToBytes(IACNode node)
        {
            using (var serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Binary))
                return serializer.Serialize(node, NodeSerializationOpts.None, true).GetData();
        }

        internal static IACNode FromBytes(byte[] data)
        {
            using (var deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary))
                return deserializer.DeserializeNode(data, NodeDeSerializationOpts.None);
        }
    }
}
