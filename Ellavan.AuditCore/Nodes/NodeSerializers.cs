// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
//
// Node serializers. For sending nodes between processes (the broker) use the binary pair:
//     byte[] bytes = NodeBytes.ToBytes(node);      IACNode node = NodeBytes.FromBytes(bytes);
// (the same as ACNodeFactory.MakeSerializer(NodeSerializationFormat.Binary).Serialize(node, NodeSerializationOpts.None, true).GetData()
//  and ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary).DeserializeNode(bytes, NodeDeSerializationOpts.None)).
//
// Binary layout: "ACN1", a flags byte (1 = the rest is deflate-compressed), then the top-level
// nodes one after another. A node is: name, node type (BinaryWriter strings), attribute count
// (int32), each attribute as name, type byte and value, child count (int32), the children.
//
// XML layout: one element per node, named after its node type (or <Node nodeType="..."> when the
// type is empty or is "Node"/"Attribute"), with a "name" attribute; node attributes are
// <Attribute name="..." type="N" value="..."/> children (N is the AttributeType number; arrays hold
// <Value> children, binary is base64), child nodes follow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace Ellavan.AuditCore.NodeSerialization
{
    /// <summary>Binary round trip of a node with its children, for the broker and files.</summary>
    public static class NodeBytes
    {
        public static byte[] ToBytes(IACNode node) => new BinaryNodeSerializer().Serialize(node, NodeSerializationOpts.None, true).GetData();

        public static IACNode FromBytes(byte[] data) => new BinaryNodeDeserializer().DeserializeNode(data, NodeDeSerializationOpts.None);
    }

    public sealed class ACBlob : IACBlob
    {
        private readonly byte[] data;

        public ACBlob(byte[] data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public byte[] GetData() => data;
        public uint GetSize() => (uint)data.Length;
        public uint Size => GetSize();
    }

    /// <summary>Shared part of the deserializers: they differ in how they read all top-level nodes.</summary>
    public abstract class NodeDeserializerBase : IACNodeDeserializer
    {
        public IACNode DeserializeNode(byte[] data, NodeDeSerializationOpts options)
        {
            return Deserialize(data, options).FirstOrDefault() ?? throw new InvalidDataException("The data holds no node.");
        }

        public ICollection<IACNode> DeserializeAll(byte[] data, NodeDeSerializationOpts options) => Deserialize(data, options);

        public ICollection<IACNode> Deserialize(byte[] data, NodeDeSerializationOpts options = NodeDeSerializationOpts.None)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            return ReadAll(data);
        }

        protected abstract List<IACNode> ReadAll(byte[] data);

        public void Dispose()
        {
        }
    }

    public sealed class BinaryNodeSerializer : IACNodeSerializer
    {
        internal static readonly byte[] Magic = Encoding.ASCII.GetBytes("ACN1");

        public IACBlob Serialize(IACNode node, NodeSerializationOpts options, bool recursive)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            bool compress = (options & NodeSerializationOpts.SerializeCompressibleMask) != 0;
            using (var output = new MemoryStream())
            {
                output.Write(Magic, 0, Magic.Length);
                output.WriteByte(compress ? (byte)1 : (byte)0);
                using (var body = compress ? new DeflateStream(output, CompressionMode.Compress, true) : null)
                using (var writer = new BinaryWriter(body ?? (Stream)output, Encoding.UTF8, true))
                    WriteNode(writer, node, recursive);
                return new ACBlob(output.ToArray());
            }
        }

        private static void WriteNode(BinaryWriter writer, IACNode node, bool recursive)
        {
            writer.Write(node.Name ?? string.Empty);
            writer.Write(node.NodeType ?? string.Empty);
            var attributes = node.AttributesDict.Values.ToList();
            writer.Write(attributes.Count);
            foreach (var attribute in attributes)
            {
                writer.Write(attribute.Name);
                writer.Write((byte)attribute.GetValueType());
                WriteValue(writer, attribute);
            }
            var children = recursive ? node.Children : new IACNode[0];
            writer.Write(children.Length);
            foreach (var child in children)
                WriteNode(writer, child, true);
        }

        private static void WriteValue(BinaryWriter writer, IACNodeAttribute attribute)
        {
            switch (attribute.GetValueType())
            {
                case AttributeType.None: break;
                case AttributeType.String:
                case AttributeType.Text: writer.Write(attribute.GetString()); break;
                case AttributeType.Int32: writer.Write(attribute.GetInt32()); break;
                case AttributeType.Int64: writer.Write(attribute.GetInt64()); break;
                case AttributeType.UInt32: writer.Write(attribute.GetUInt32()); break;
                case AttributeType.UInt64: writer.Write(attribute.GetUInt64()); break;
                case AttributeType.Bool: writer.Write(attribute.GetBool()); break;
                case AttributeType.Guid: writer.Write(attribute.GetGuid().ToByteArray()); break;
                case AttributeType.Binary: WriteArray(writer, attribute.GetBinary(), writer.Write); break;
                case AttributeType.ArrayOfString: WriteArray(writer, attribute.GetMVString(), writer.Write); break;
                case AttributeType.ArrayOfInt32: WriteArray(writer, attribute.GetMVInt32(), writer.Write); break;
                case AttributeType.ArrayOfInt64: WriteArray(writer, attribute.GetMVInt64(), writer.Write); break;
                case AttributeType.ArrayOfBool: WriteArray(writer, attribute.GetMVBool(), writer.Write); break;
                case AttributeType.ArrayOfGuid: WriteArray(writer, attribute.GetMVGuid(), g => writer.Write(g.ToByteArray())); break;
                default: throw new InvalidDataException("Attribute '" + attribute.Name + "' has no value type.");
            }
        }

        private static void WriteArray<T>(BinaryWriter writer, T[] items, Action<T> write)
        {
            writer.Write(items.Length);
            foreach (var item in items)
                write(item);
        }

        public void Dispose()
        {
        }
    }

    public sealed class BinaryNodeDeserializer : NodeDeserializerBase
    {
        protected override List<IACNode> ReadAll(byte[] data)
        {
            var magic = BinaryNodeSerializer.Magic;
            if (data.Length < magic.Length + 1 || !magic.SequenceEqual(data.Take(magic.Length)))
                throw new InvalidDataException("The data is not a binary node.");
            var input = new MemoryStream(data, magic.Length + 1, data.Length - magic.Length - 1);
            Stream body = data[magic.Length] == 1 ? new MemoryStream() : input;
            if (body != input)
            {
                using (var inflate = new DeflateStream(input, CompressionMode.Decompress))
                    inflate.CopyTo(body);
                body.Position = 0;
            }
            var nodes = new List<IACNode>();
            using (var reader = new BinaryReader(body, Encoding.UTF8))
                while (body.Position < body.Length)
                    nodes.Add(ReadNode(reader));
            return nodes;
        }

        private static ACNode ReadNode(BinaryReader reader)
        {
            var node = new ACNode(reader.ReadString(), reader.ReadString());
            int attributeCount = reader.ReadInt32();
            for (int i = 0; i < attributeCount; i++)
            {
                string name = reader.ReadString();
                var type = (AttributeType)reader.ReadByte();
                node.Set(name, type, ReadValue(reader, type));
            }
            int childCount = reader.ReadInt32();
            for (int i = 0; i < childCount; i++)
                node.AddChild(ReadNode(reader));
            return node;
        }

        private static object ReadValue(BinaryReader reader, AttributeType type)
        {
            switch (type)
            {
                case AttributeType.None: return null;
                case AttributeType.String:
                case AttributeType.Text: return reader.ReadString();
                case AttributeType.Int32: return reader.ReadInt32();
                case AttributeType.Int64: return reader.ReadInt64();
                case AttributeType.UInt32: return reader.ReadUInt32();
                case AttributeType.UInt64: return reader.ReadUInt64();
                case AttributeType.Bool: return reader.ReadBoolean();
                case AttributeType.Guid: return new Guid(reader.ReadBytes(16));
                case AttributeType.Binary: return ReadArray(reader, reader.ReadByte);
                case AttributeType.ArrayOfString: return ReadArray(reader, reader.ReadString);
                case AttributeType.ArrayOfInt32: return ReadArray(reader, reader.ReadInt32);
                case AttributeType.ArrayOfInt64: return ReadArray(reader, reader.ReadInt64);
                case AttributeType.ArrayOfBool: return ReadArray(reader, reader.ReadBoolean);
                case AttributeType.ArrayOfGuid: return ReadArray(reader, () => new Guid(reader.ReadBytes(16)));
                default: throw new InvalidDataException("Unknown attribute type " + (int)type + ".");
            }
        }

        private static T[] ReadArray<T>(BinaryReader reader, Func<T> read)
        {
            var items = new T[reader.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
                items[i] = read();
            return items;
        }
    }

    public sealed class XmlNodeSerializer : IACNodeSerializer
    {
        internal const string NodeElement = "Node", AttributeElement = "Attribute", ValueElement = "Value";

        public IACBlob Serialize(IACNode node, NodeSerializationOpts options, bool recursive)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = (options & NodeSerializationOpts.Pretty) != 0 };
            using (var output = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(output, settings))
                    WriteNode(writer, node, recursive);
                return new ACBlob(output.ToArray());
            }
        }

        private static void WriteNode(XmlWriter writer, IACNode node, bool recursive)
        {
            string type = node.NodeType ?? string.Empty;
            bool plain = type.Length == 0 || type == NodeElement || type == AttributeElement;
            writer.WriteStartElement(plain ? NodeElement : XmlConvert.EncodeLocalName(type));
            if (plain)
                writer.WriteAttributeString("nodeType", type);
            writer.WriteAttributeString("name", node.Name ?? string.Empty);
            foreach (var attribute in node.AttributesDict.Values)
            {
                var valueType = attribute.GetValueType();
                writer.WriteStartElement(AttributeElement);
                writer.WriteAttributeString("name", attribute.Name);
                writer.WriteAttributeString("type", ((int)valueType).ToString(CultureInfo.InvariantCulture));
                if (XmlValues.IsArray(valueType))
                    foreach (var item in XmlValues.Items(attribute))
                        writer.WriteElementString(ValueElement, item);
                else if (valueType != AttributeType.None)
                    writer.WriteAttributeString("value", XmlValues.ToText(attribute));
                writer.WriteEndElement();
            }
            if (recursive)
                foreach (var child in node.Children)
                    WriteNode(writer, child, true);
            writer.WriteEndElement();
        }

        public void Dispose()
        {
        }
    }

    public sealed class XmlNodeDeserializer : NodeDeserializerBase
    {
        protected override List<IACNode> ReadAll(byte[] data)
        {
            var document = new XmlDocument();
            // A fragment may hold several top-level nodes.
            var fragment = document.CreateDocumentFragment();
            using (var reader = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true, IgnoreComments = true }))
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    var read = document.ReadNode(reader);
                    if (read is XmlElement)
                        fragment.AppendChild(read);
                }
            }
            return fragment.ChildNodes.OfType<XmlElement>().Select(e => (IACNode)ReadNode(e)).ToList();
        }

        private static ACNode ReadNode(XmlElement element)
        {
            string type = element.LocalName == XmlNodeSerializer.NodeElement ? element.GetAttribute("nodeType") : XmlConvert.DecodeName(element.LocalName);
            var node = new ACNode(element.GetAttribute("name"), type);
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.LocalName != XmlNodeSerializer.AttributeElement)
                {
                    node.AddChild(ReadNode(child));
                    continue;
                }
                var valueType = (AttributeType)int.Parse(child.GetAttribute("type"), CultureInfo.InvariantCulture);
                object value = XmlValues.IsArray(valueType)
                    ? XmlValues.FromItems(valueType, child.ChildNodes.OfType<XmlElement>().Select(v => v.InnerText).ToArray())
                    : XmlValues.FromText(valueType, child.GetAttribute("value"));
                node.Set(child.GetAttribute("name"), valueType, value);
            }
            return node;
        }
    }

    /// <summary>Attribute values as text, shared by the XML and JSON formats.</summary>
    internal static class XmlValues
    {
        public static bool IsArray(AttributeType type) => type >= AttributeType.ArrayOfString && type <= AttributeType.ArrayOfGuid;

        public static string ToText(IACNodeAttribute attribute)
        {
            switch (attribute.GetValueType())
            {
                case AttributeType.Bool: return XmlConvert.ToString(attribute.GetBool());
                case AttributeType.Binary: return Convert.ToBase64String(attribute.GetBinary());
                default: return attribute.GetString();
            }
        }

        public static IEnumerable<string> Items(IACNodeAttribute attribute)
        {
            return attribute.GetValueType() == AttributeType.ArrayOfBool
                ? attribute.GetMVBool().Select(XmlConvert.ToString)
                : attribute.GetMVString();
        }

        public static object FromText(AttributeType type, string text)
        {
            switch (type)
            {
                case AttributeType.None: return null;
                case AttributeType.String:
                case AttributeType.Text: return text;
                case AttributeType.Int32: return XmlConvert.ToInt32(text);
                case AttributeType.Int64: return XmlConvert.ToInt64(text);
                case AttributeType.UInt32: return XmlConvert.ToUInt32(text);
                case AttributeType.UInt64: return XmlConvert.ToUInt64(text);
                case AttributeType.Bool: return XmlConvert.ToBoolean(text);
                case AttributeType.Guid: return Guid.Parse(text);
                case AttributeType.Binary: return Convert.FromBase64String(text);
                default: throw new InvalidDataException("Unknown attribute type " + (int)type + ".");
            }
        }

        public static object FromItems(AttributeType type, string[] items)
        {
            switch (type)
            {
                case AttributeType.ArrayOfString: return items;
                case AttributeType.ArrayOfInt32: return items.Select(XmlConvert.ToInt32).ToArray();
                case AttributeType.ArrayOfInt64: return items.Select(XmlConvert.ToInt64).ToArray();
                case AttributeType.ArrayOfBool: return items.Select(XmlConvert.ToBoolean).ToArray();
                default: return items.Select(Guid.Parse).ToArray();
            }
        }
    }

    /// <summary>
    /// JSON text of a node: {"name":..,"type":..,"attributes":{name:value,...},"children":[...]}.
    /// Numbers and bools are JSON numbers and bools; Guids, binary (base64) and text are strings.
    /// </summary>
    public sealed class JsonNodeSerializer : IACNodeSerializer
    {
        public IACBlob Serialize(IACNode node, NodeSerializationOpts options, bool recursive)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            var text = new StringBuilder();
            WriteNode(text, node, recursive, (options & NodeSerializationOpts.Pretty) != 0 ? 0 : -1);
            return new ACBlob(new UTF8Encoding(false).GetBytes(text.ToString()));
        }

        private static void WriteNode(StringBuilder text, IACNode node, bool recursive, int depth)
        {
            var children = recursive ? node.Children : new IACNode[0];
            text.Append('{');
            NewLine(text, depth + 1).Append(Quote("name")).Append(':').Append(Quote(node.Name)).Append(',');
            NewLine(text, depth + 1).Append(Quote("type")).Append(':').Append(Quote(node.NodeType)).Append(',');
            NewLine(text, depth + 1).Append(Quote("attributes")).Append(":{");
            bool first = true;
            foreach (var attribute in node.AttributesDict.Values)
            {
                if (!first) text.Append(',');
                first = false;
                NewLine(text, depth + 2).Append(Quote(attribute.Name)).Append(':').Append(Value(attribute));
            }
            text.Append("},");
            NewLine(text, depth + 1).Append(Quote("children")).Append(":[");
            for (int i = 0; i < children.Length; i++)
            {
                if (i > 0) text.Append(',');
                NewLine(text, depth + 2);
                WriteNode(text, children[i], true, depth < 0 ? -1 : depth + 2);
            }
            text.Append(']');
            NewLine(text, depth).Append('}');
        }

        private static StringBuilder NewLine(StringBuilder text, int depth)
        {
            return depth < 0 ? text : text.Append('\n').Append(' ', 2 * depth);
        }

        private static string Value(IACNodeAttribute attribute)
        {
            var type = attribute.GetValueType();
            bool number = type == AttributeType.Int32 || type == AttributeType.Int64 || type == AttributeType.UInt32 || type == AttributeType.UInt64;
            if (XmlValues.IsArray(type))
            {
                var items = XmlValues.Items(attribute);
                bool plain = type == AttributeType.ArrayOfInt32 || type == AttributeType.ArrayOfInt64 || type == AttributeType.ArrayOfBool;
                return "[" + string.Join(",", items.Select(i => plain ? i : Quote(i))) + "]";
            }
            if (type == AttributeType.None)
                return "null";
            return number || type == AttributeType.Bool ? XmlValues.ToText(attribute) : Quote(XmlValues.ToText(attribute));
        }

        private static string Quote(string value)
        {
            var text = new StringBuilder("\"");
            foreach (char c in value ?? string.Empty)
            {
                if (c == '"' || c == '\\') text.Append('\\').Append(c);
                else if (c < ' ') text.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                else text.Append(c);
            }
            return text.Append('"').ToString();
        }

        public void Dispose()
        {
        }
    }
}
