/*
 * Keeps a list of items mirrored as child nodes of one IACNode, which is created on first use. Add
 * turns each item into a node through the supplied creator and attaches it. Contains, CopyTo,
 * Count and enumeration use only the list, not the node tree.
 */
using Ellavan.AuditCore;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public class NodeCollection<T> : ICollection<T>
    {
        private IACNode basenode;
        private readonly List<T> nodes = new List<T>();
        private Func<T, IACNode> createNodeFunc;
        private string name;
        private string type;

        public NodeCollection(Func<T, IACNode> nodeCreator)
        {
            this.createNodeFunc = nodeCreator;
        }

        public NodeCollection(string name, Func<T, IACNode> nodeCreator) : this(nodeCreator)
        {
            SetName(name);
            // The chained constructor has already stored the creator.
            this.createNodeFunc = nodeCreator;
        }

        public NodeCollection(string name, string type, Func<T, IACNode> nodeCreator) : this(name, nodeCreator)
        {
            SetType(type);
        }

        public string Name
        {
            get { return name; }
        }

        void SetName(string name)
        {
            this.name = name;
        }

        string GetCollectionType()
        {
            return this.type;
        }

        void SetType(string type)
        {
            this.type = type;
        }

        public IACNode Node
        {
            get
            {
                if (this.basenode == null)
                {
                    this.basenode = ACNodeFactory.CreateNode();
                    // The name is applied only when it is non-empty. A missing type becomes an
                    // empty NodeType rather than null.
                    if (!string.IsNullOrEmpty(Name))
                        this.basenode.Name = Name;

                    this.basenode.NodeType = GetCollectionType() ?? string.Empty;
                }

                return basenode;
            }
        }

        public void Add(T item)
        {
            // The child is attached before the item is listed, so if the creator throws, neither
            // is changed.
            Node.AddChild(createNodeFunc(item));
            nodes.Add(item);
        }

        public void Clear()
        {
            // Removing from the last index down keeps lower indices valid. Every child of Node is
            // removed, including any attached to it directly rather than through Add.
            for (var i = Node.GetChildCount(); i > 0; i--)
            {
                Node.RemoveChildByIndex(i - 1);
            }
            nodes.Clear();
        }

        public bool Contains(T item)
        {
            return nodes.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            nodes.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.nodes.Count; }
        }

        public bool IsReadOnly
        {
            // This is the list's own flag, which is false, so the collection is writable.
            get { return ((ICollection<T>)this.nodes).IsReadOnly; }
        }

        public bool Remove(T item)
        {
            bool removed = this.nodes.Remove(item);
            if (removed)
            {
                // The creator is called again to build a new node for the item, so which child
                // goes depends on how RemoveChild matches that node to the attached one.
                Node.RemoveChild(createNodeFunc(item));
            }
            return removed;
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.nodes.GetEnumerator();
        }
    }
}
