using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Xunit;

namespace Security.Tests
{
    public class AuditCoreNodeTests
    {
        private static readonly Guid Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        private static IACNode MakeTree()
        {
            var root = ACNodeFactory.CreateNode("Root", "Configuration");
            root.SetAttribute("Text", "a \"quoted\" <value> & more");
            root.SetAttribute("Flag", true);
            root.SetAttribute("Count", -5);
            root.SetAttribute("Big", long.MaxValue);
            root.SetAttribute("Unsigned", uint.MaxValue);
            root.SetAttribute("Mask", ulong.MaxValue);
            root.SetAttribute("Id", Id);
            root.SetAttribute("Data", new byte[] { 0, 1, 255 });
            root.SetAttribute("Names", new[] { "x", "", "z" });
            root.SetAttribute("Numbers", new[] { 1, -2 });
            root.SetEmptyAttribute("Nothing");
            var child = root.AddChild("Child");
            child.SetAttribute("Enabled", false);
            child.AddChild("Grandchild", "Node").SetAttribute("Deep", 1L);
            root.AddChild("", "Attribute");
            return root;
        }

        private static void AssertSame(IACNode expected, IACNode actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.NodeType, actual.NodeType);
            var expectedAttributes = expected.AttributesDict.Values.ToList();
            Assert.Equal(expectedAttributes.Select(a => a.Name), actual.AttributesDict.Values.Select(a => a.Name));
            foreach (var attribute in expectedAttributes)
            {
                var other = actual.CheckAttribute(attribute.Name);
                Assert.Equal(attribute.GetValueType(), other.GetValueType());
                Assert.Equal(attribute.Value, other.Value);
            }
            Assert.Equal(expected.ChildCount, actual.ChildCount);
            for (uint i = 0; i < expected.ChildCount; i++)
                AssertSame(expected.Children[i], actual.Children[i]);
        }

        [Theory]
        [InlineData(NodeSerializationFormat.Binary, NodeSerializationOpts.None)]
        [InlineData(NodeSerializationFormat.PACKED_BINARY, NodeSerializationOpts.SerializeCompressibleMask)]
        [InlineData(NodeSerializationFormat.Xml, NodeSerializationOpts.Pretty)]
        public void TreeComesBackTheSameThroughEachFormat(NodeSerializationFormat format, NodeSerializationOpts options)
        {
            var tree = MakeTree();
            var blob = ACNodeFactory.MakeSerializer(format).Serialize(tree, options, true);
            Assert.Equal(blob.GetData().Length, (int)blob.GetSize());

            var nodes = ACNodeFactory.MakeDeserializer(format).DeserializeAll(blob.GetData(), NodeDeSerializationOpts.None);

            AssertSame(tree, Assert.Single(nodes));
        }

        [Fact]
        public void BrokerBytesKeepTheTreeAndNonRecursiveLeavesChildrenOut()
        {
            var tree = MakeTree();
            AssertSame(tree, NodeBytes.FromBytes(NodeBytes.ToBytes(tree)));

            var bytes = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Binary).Serialize(tree, NodeSerializationOpts.None, false).GetData();
            var top = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary).DeserializeNode(bytes, NodeDeSerializationOpts.None);
            Assert.Equal(0u, top.ChildCount);
            Assert.Equal(-5, top.GetAttributeInt32("Count"));
        }

        [Fact]
        public void XmlRootIsNamedAfterTheNodeTypeAndAttributesCarryNameAndValue()
        {
            // 043 RequestProcessorHelper loads the XML text and reads /IxdevoPacket, then children by @name and @value.
            var packet = ACNodeFactory.CreateNode("", "IxdevoPacket");
            packet.AddChild("Header").AddChild("Response").SetAttribute("ErrorCode", 7);
            var text = Encoding.UTF8.GetString(ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(packet, NodeSerializationOpts.None, true).GetData());

            var document = new XmlDocument();
            document.LoadXml(text);
            var code = document.SelectSingleNode("/IxdevoPacket/*[@name='Header']/*[@name='Response']/*[@name='ErrorCode']");
            Assert.Equal("7", code.Attributes["value"].Value);
        }

        [Fact]
        public void MissingAndMistypedAttributes()
        {
            var node = MakeTree();

            Assert.Null(node.CheckAttribute("Absent"));
            Assert.Equal(42, node.GetAttributeInt32("Absent", 42));
            Assert.Throws<KeyNotFoundException>(() => node.GetAttributeString("Absent"));
            Assert.Throws<KeyNotFoundException>(() => node.GetChildByName("Absent"));
            Assert.Null(node.CheckChildByName("Absent"));
            // Any type reads as text (134 AzureADSnapshotWriter); a Guid is no number.
            Assert.Equal(Id.ToString(), node.GetAttributeString("Id"));
            Assert.Throws<InvalidCastException>(() => node.GetAttributeInt32("Id"));
            Assert.True(node.CheckAttribute("Nothing").Empty);
            Assert.Equal(AttributeType.GUID, node.CheckAttribute("Id").GetValueType());
        }

        [Fact]
        public void HandlesShareTheTree()
        {
            var root = ACNodeFactory.CreateNode("Root");
            root.Path = @"\System";
            // 159 AddChildNoReturnValue disposes the returned handle; the child stays.
            root.AddChild("Include").Dispose();
            // 141 ACNodeChainToTarget fills a node after adding it.
            var added = ACNodeFactory.CreateNode("Later");
            root.AddChild(added);
            added.SetAttribute("Value", "set after adding");
            // 130 SPOActivityUpdater changes an attribute through its handle.
            root.SetAttribute("Label", "Request");
            root.GetAttribute("Label").SetValue("Changed");

            Assert.NotNull(root.CheckChildByName("include"));
            Assert.Equal("set after adding", root.GetChildByName("Later").GetAttributeString("Value"));
            Assert.Equal("Changed", root.GetAttributeString("Label"));
            Assert.Equal(@"\System\Later", added.Path);

            var copy = root.CloneNode(true);
            copy.GetChildByName("Later").SetAttribute("Value", "copy");
            Assert.Equal("set after adding", added.GetAttributeString("Value"));
        }
    }
}
