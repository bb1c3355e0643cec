// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCore
{
    public enum NodeSerializationFormat
    {
        Binary = 1,
        Xml = 2,
        /// <summary>Written only; no caller reads it back.</summary>
        Json = 3,
        Bin = Binary,
        PACKED_BINARY = Binary,
    }

    [Flags]
    public enum NodeSerializationOpts
    {
        None = 0,
        Default = None,
        /// <summary>Indented text (XML, JSON).</summary>
        Pretty = 1,
        Indent = Pretty,
        /// <summary>Binary: the payload is compressed (deflate); the reader finds this in the header.</summary>
        SerializeCompressibleMask = 2,
        /// <summary>Accepted and not acted on: no caller shows what a context property is.</summary>
        EncryptContextProperties = 4,
    }

    [Flags]
    public enum NodeDeSerializationOpts
    {
        None = 0,
        none = None,
        Default = None,
        /// <summary>Accepted for compressed binary data; the binary header tells the reader anyway.</summary>
        Compress = 1,
    }

    /// <summary>Bytes made by a serializer.</summary>
    public interface IACBlob
    {
        byte[] GetData();
        uint GetSize();
        uint Size { get; }
    }

    public interface IACNodeSerializer : IDisposable
    {
        /// <summary>Serializes the node; recursive false leaves the children out.</summary>
        IACBlob Serialize(IACNode node, NodeSerializationOpts options, bool recursive);
    }

    public interface IACNodeDeserializer : IDisposable
    {
        /// <summary>Reads the first node of the data.</summary>
        IACNode DeserializeNode(byte[] data, NodeDeSerializationOpts options);
        /// <summary>Reads every top-level node of the data.</summary>
        ICollection<IACNode> Deserialize(byte[] data, NodeDeSerializationOpts options = NodeDeSerializationOpts.None);
        ICollection<IACNode> DeserializeAll(byte[] data, NodeDeSerializationOpts options);
    }
}
