// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// A named, typed node of a tree, holding typed attributes and child nodes.
    /// Child and attribute names are compared case-insensitively.
    /// A node object is a handle: Dispose releases the handle only and never changes the tree, so a
    /// child handle may be disposed while the child stays in its parent.
    /// Getters without a default throw KeyNotFoundException for a missing attribute; Check* give null.
    /// </summary>
    public interface IACNode : IDisposable
    {
        string Name { get; set; }
        string GetName();
        string NodeType { get; set; }
        string GetNodeType();
        void SetType(string nodeType);
        /// <summary>Backslash-separated names from the root, e.g. "\System\ManagedObjects".</summary>
        string Path { get; set; }
        void SetPath(string path);
        IACNode GetParent();
        /// <summary>Throws when the handle is no longer usable; calling it on null throws too.</summary>
        void Validate();
        /// <summary>Readable text of the node (indented XML), with its children when recursive.</summary>
        string ToStringPresentation(bool recursive = true);

        // Attributes
        IACNodeAttribute CheckAttribute(string name);
        IACNodeAttribute GetAttribute(string name);
        bool AttributeExists(string name);
        IDictionary<string, IACNodeAttribute> AttributesDict { get; }
        void DeleteAttribute(string name);

        void SetAttribute(string name, string value);
        void SetAttribute(string name, bool value);
        void SetAttribute(string name, int value);
        void SetAttribute(string name, long value);
        void SetAttribute(string name, uint value);
        void SetAttribute(string name, ulong value);
        void SetAttribute(string name, Guid value);
        void SetAttribute(string name, byte[] value);
        void SetAttribute(string name, string[] value);
        void SetAttribute(string name, int[] value);
        void SetAttribute(string name, long[] value);
        void SetAttribute(string name, bool[] value);
        void SetAttribute(string name, Guid[] value);
        /// <summary>Sets a copy of the attribute (of any node) on this node.</summary>
        void SetAttribute(IACNodeAttribute attribute);
        /// <summary>Sets the attribute and returns it.</summary>
        IACNodeAttribute CreateAttribute(string name, string value);
        /// <summary>Sets an attribute that has a name and no value.</summary>
        void SetEmptyAttribute(string name);

        string GetAttributeString(string name);
        string GetAttributeString(string name, string defaultValue);
        bool GetAttributeBool(string name);
        bool GetAttributeBool(string name, bool defaultValue);
        int GetAttributeInt32(string name);
        int GetAttributeInt32(string name, int defaultValue);
        long GetAttributeInt64(string name);
        long GetAttributeInt64(string name, long defaultValue);
        uint GetAttributeUInt32(string name);
        uint GetAttributeUInt32(string name, uint defaultValue);
        ulong GetAttributeUInt64(string name);
        ulong GetAttributeUInt64(string name, ulong defaultValue);
        Guid GetAttributeGuid(string name);
        Guid GetAttributeGuid(string name, Guid defaultValue);
        byte[] GetAttributeBinary(string name);
        string[] GetAttributeMVString(string name);

        // Children
        IACNode AddChild(string name);
        IACNode AddChild(string name, string nodeType);
        /// <summary>Adds the node itself (not a copy) as the last child and returns it.</summary>
        IACNode AddChild(IACNode child);
        IACNode CheckChildByName(string name);
        /// <summary>The child of that name, added when missing.</summary>
        IACNode GetOrCreateChild(string name);
        IACNode GetChildByName(string name);
        IACNode GetChildByIndex(uint index);
        IACNode GetChildByIndex(int index);
        IDictionary<string, IACNode> ChildrenDict { get; }
        IDictionary<string, IACNode> GetChildrenDict();
        IACNode[] Children { get; }
        uint ChildCount { get; }
        uint GetChildCount();
        void RemoveChild(IACNode child);
        void RemoveChild(string name);
        void RemoveChildByIndex(uint index);
        void RemoveChildByIndex(int index);

        /// <summary>A copy with no parent; deep copies the children too.</summary>
        IACNode CloneNode(bool deep);
        /// <summary>Another handle to the same node.</summary>
        IACNode ShallowCopy();
    }
}
