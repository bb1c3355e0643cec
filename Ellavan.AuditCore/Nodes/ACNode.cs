// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// The in-memory node tree behind IACNode. Children keep their order; lookups by name take the
    /// first child of that name. ChildrenDict and AttributesDict are snapshots: changing them does
    /// not change the node.
    /// </summary>
    public sealed class ACNode : IACNode
    {
        private static readonly StringComparer NameComparer = StringComparer.OrdinalIgnoreCase;
        private readonly List<ACNode> children = new List<ACNode>();
        private readonly List<ACNodeAttribute> attributes = new List<ACNodeAttribute>();
        private string name;
        private string nodeType;
        private ACNode parent;
        private string path;

        public ACNode(string name, string nodeType)
        {
            Name = name;
            this.nodeType = nodeType ?? string.Empty;
        }

        public string Name
        {
            get => name;
            set => name = value ?? string.Empty;
        }

        public string GetName() => Name;

        public string NodeType
        {
            get => nodeType;
            set => nodeType = value ?? string.Empty;
        }

        public string GetNodeType() => NodeType;

        public void SetType(string nodeType) => NodeType = nodeType;

        /// <summary>
        /// A child's path is its parent's path plus its name. A node with no parent has the path
        /// it was given (e.g. by the configuration store), else "\" plus its name.
        /// </summary>
        public string Path
        {
            get => parent != null ? parent.Path.TrimEnd('\\') + "\\" + Name : path ?? "\\" + Name;
            set => path = value;
        }

        public void SetPath(string path) => Path = path;

        public IACNode GetParent() => parent;

        public void Validate()
        {
            // A managed node stays usable for as long as it is referenced.
        }

        public string ToStringPresentation(bool recursive = true)
        {
            var blob = new NodeSerialization.XmlNodeSerializer().Serialize(this, NodeSerializationOpts.Pretty, recursive);
            return System.Text.Encoding.UTF8.GetString(blob.GetData());
        }

        public void Dispose()
        {
            // A handle over managed memory: nothing to release, and the tree stays as it is.
        }

        public IACNode ShallowCopy() => this;

        #region Attributes

        public IACNodeAttribute CheckAttribute(string name)
        {
            return attributes.FirstOrDefault(a => NameComparer.Equals(a.Name, name));
        }

        public IACNodeAttribute GetAttribute(string name)
        {
            return CheckAttribute(name) ?? throw new KeyNotFoundException("Node '" + Path + "' has no attribute '" + name + "'.");
        }

        public bool AttributeExists(string name) => CheckAttribute(name) != null;

        public IDictionary<string, IACNodeAttribute> AttributesDict
        {
            get
            {
                var dict = new Dictionary<string, IACNodeAttribute>(NameComparer);
                foreach (var attribute in attributes)
                    dict[attribute.Name] = attribute;
                return dict;
            }
        }

        public void DeleteAttribute(string name)
        {
            attributes.RemoveAll(a => NameComparer.Equals(a.Name, name));
        }

        public void SetAttribute(IACNodeAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            Set(attribute.Name, attribute.ValueType, attribute.Value);
        }

        public IACNodeAttribute CreateAttribute(string name, string value) => Set(name, AttributeType.String, value);

        public void SetEmptyAttribute(string name) => Set(name, AttributeType.None, null);

        /// <summary>Changes the attribute of that name in place, or adds it.</summary>
        internal ACNodeAttribute Set(string name, AttributeType type, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            var attribute = (ACNodeAttribute)CheckAttribute(name);
            if (attribute != null)
                attribute.Set(type, value);
            else
                attributes.Add(attribute = new ACNodeAttribute(name, type, value));
            return attribute;
        }

        public void SetAttribute(string name, string value) => Set(name, AttributeType.String, value);
        public void SetAttribute(string name, bool value) => Set(name, AttributeType.Bool, value);
        public void SetAttribute(string name, int value) => Set(name, AttributeType.Int32, value);
        public void SetAttribute(string name, long value) => Set(name, AttributeType.Int64, value);
        public void SetAttribute(string name, uint value) => Set(name, AttributeType.UInt32, value);
        public void SetAttribute(string name, ulong value) => Set(name, AttributeType.UInt64, value);
        public void SetAttribute(string name, Guid value) => Set(name, AttributeType.Guid, value);
        public void SetAttribute(string name, byte[] value) => Set(name, AttributeType.Binary, value);
        public void SetAttribute(string name, string[] value) => Set(name, AttributeType.ArrayOfString, value);
        public void SetAttribute(string name, int[] value) => Set(name, AttributeType.ArrayOfInt32, value);
        public void SetAttribute(string name, long[] value) => Set(name, AttributeType.ArrayOfInt64, value);
        public void SetAttribute(string name, bool[] value) => Set(name, AttributeType.ArrayOfBool, value);
        public void SetAttribute(string name, Guid[] value) => Set(name, AttributeType.ArrayOfGuid, value);

        private T Get<T>(string name, Func<IACNodeAttribute, T> read) => read(GetAttribute(name));

        private T Get<T>(string name, T defaultValue, Func<IACNodeAttribute, T> read)
        {
            var attribute = CheckAttribute(name);
            return attribute == null ? defaultValue : read(attribute);
        }

        public string GetAttributeString(string name) => Get(name, a => a.GetString());
        public string GetAttributeString(string name, string defaultValue) => Get(name, defaultValue, a => a.GetString());
        public bool GetAttributeBool(string name) => Get(name, a => a.GetBool());
        public bool GetAttributeBool(string name, bool defaultValue) => Get(name, defaultValue, a => a.GetBool());
        public int GetAttributeInt32(string name) => Get(name, a => a.GetInt32());
        public int GetAttributeInt32(string name, int defaultValue) => Get(name, defaultValue, a => a.GetInt32());
        public long GetAttributeInt64(string name) => Get(name, a => a.GetInt64());
        public long GetAttributeInt64(string name, long defaultValue) => Get(name, defaultValue, a => a.GetInt64());
        public uint GetAttributeUInt32(string name) => Get(name, a => a.GetUInt32());
        public uint GetAttributeUInt32(string name, uint defaultValue) => Get(name, defaultValue, a => a.GetUInt32());
        public ulong GetAttributeUInt64(string name) => Get(name, a => a.GetUInt64());
        public ulong GetAttributeUInt64(string name, ulong defaultValue) => Get(name, defaultValue, a => a.GetUInt64());
        public Guid GetAttributeGuid(string name) => Get(name, a => a.GetGuid());
        public Guid GetAttributeGuid(string name, Guid defaultValue) => Get(name, defaultValue, a => a.GetGuid());
        public byte[] GetAttributeBinary(string name) => Get(name, a => a.GetBinary());
        public string[] GetAttributeMVString(string name) => Get(name, a => a.GetMVString());

        #endregion

        #region Children

        public IACNode AddChild(string name) => AddChild(new ACNode(name, string.Empty));

        public IACNode AddChild(string name, string nodeType) => AddChild(new ACNode(name, nodeType));

        public IACNode AddChild(IACNode child)
        {
            var node = child as ACNode ?? throw new ArgumentException("Only nodes made by ACNodeFactory can be added.", nameof(child));
            for (var ancestor = this; ancestor != null; ancestor = ancestor.parent)
                if (ancestor == node)
                    throw new InvalidOperationException("A node cannot be added below itself.");
            node.parent?.children.Remove(node);
            node.parent = this;
            children.Add(node);
            return node;
        }

        public IACNode CheckChildByName(string name)
        {
            return children.FirstOrDefault(c => NameComparer.Equals(c.Name, name));
        }

        public IACNode GetOrCreateChild(string name) => CheckChildByName(name) ?? AddChild(name);

        public IACNode GetChildByName(string name)
        {
            return CheckChildByName(name) ?? throw new KeyNotFoundException("Node '" + Path + "' has no child '" + name + "'.");
        }

        public IACNode GetChildByIndex(uint index)
        {
            if (index >= children.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return children[(int)index];
        }

        public IACNode GetChildByIndex(int index) => GetChildByIndex(checked((uint)index));

        public IDictionary<string, IACNode> ChildrenDict
        {
            get
            {
                var dict = new Dictionary<string, IACNode>(NameComparer);
                foreach (var child in children)
                    if (!dict.ContainsKey(child.Name))
                        dict.Add(child.Name, child);
                return dict;
            }
        }

        public IDictionary<string, IACNode> GetChildrenDict() => ChildrenDict;

        public IACNode[] Children => children.ToArray<IACNode>();

        public uint ChildCount => (uint)children.Count;

        public uint GetChildCount() => ChildCount;

        public void RemoveChild(IACNode child)
        {
            var node = child as ACNode;
            if (node == null || node.parent != this)
                throw new ArgumentException("The node is not a child of '" + Path + "'.", nameof(child));
            children.Remove(node);
            node.parent = null;
        }

        public void RemoveChild(string name) => RemoveChild(GetChildByName(name));

        public void RemoveChildByIndex(uint index) => RemoveChild(GetChildByIndex(index));

        public void RemoveChildByIndex(int index) => RemoveChildByIndex(checked((uint)index));

        #endregion

        public IACNode CloneNode(bool deep)
        {
            var copy = new ACNode(Name, NodeType) { path = parent != null ? Path : path };
            copy.attributes.AddRange(attributes.Select(a => a.Copy()));
            if (deep)
                foreach (var child in children)
                    copy.AddChild(child.CloneNode(true));
            return copy;
        }

        public override string ToString() => Path;
    }
}
