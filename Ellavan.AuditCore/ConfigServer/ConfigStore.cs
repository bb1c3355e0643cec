// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ellavan.AuditCore.ConfigServer
{
    /// <summary>
    /// IConfigServer over one file in the data folder (store.dat, the whole tree in the binary node
    /// format). Every call holds the folder lock, reads the tree, and a change writes it back and
    /// appends what changed to the change journal, which subscribers in every process read.
    /// </summary>
    internal sealed class ConfigStore : IConfigServer
    {
        readonly string folder;

        internal ConfigStore(string folder)
        {
            this.folder = folder;
        }

        string StoreFile => System.IO.Path.Combine(folder, "store.dat");

        IACNode LoadRoot()
        {
            return File.Exists(StoreFile) && new FileInfo(StoreFile).Length > 0
                ? NodeCodec.FromBytes(File.ReadAllBytes(StoreFile))
                : new ACNode("ROOT", null);
        }

        internal void Apply(IEnumerable<Action<Session>> operations)
        {
            using (new FolderLock(folder))
            {
                var session = new Session(LoadRoot());
                foreach (var operation in operations)
                    operation(session);
                if (session.Changes.Count == 0)
                    return;
                // Written beside the store and moved over it, so that no reader ever finds it half written.
                File.WriteAllBytes(StoreFile + ".new", NodeCodec.ToBytes(session.Root));
                if (File.Exists(StoreFile))
                    File.Replace(StoreFile + ".new", StoreFile, null);
                else
                    File.Move(StoreFile + ".new", StoreFile);
                ChangeJournal.Append(folder, session.Changes);
            }
            ConfigSubscriptionsMgr.Poke(folder);
        }

        void Apply(Action<Session> operation, IOperationsGroup grp)
        {
            if (grp is OperationsGroup group && group.Store == this)
                group.Operations.Add(operation);
            else if (grp != null)
                throw new ArgumentException("The group belongs to another store.", nameof(grp));
            else
                Apply(new[] { operation });
        }

        T Read<T>(Func<IACNode, T> read)
        {
            using (new FolderLock(folder))
                return read(LoadRoot());
        }

        public IOperationsGroup CreateGroup() => new OperationsGroup(this);

        public void Store(IACNode node, EnumStoreMode mode) => Store(node, mode, null);
        public void Store(ICollection<IACNode> nodes, EnumStoreMode mode) => Store(nodes, mode, null);
        public void Store(IACNode node, EnumStoreMode mode, IOperationsGroup grp)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            Apply(s => s.Store(node, mode), grp);
        }
        public void Store(ICollection<IACNode> nodes, EnumStoreMode mode, IOperationsGroup grp)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));
            Apply(s => { foreach (var node in nodes) s.Store(node, mode); }, grp);
        }

        public void DeleteByPath(string path) => DeleteByPath(path, null);
        public void DeleteByParentPath(string pathToParent) => DeleteByParentPath(pathToParent, null);
        public void DeleteByFilter(IACNode nodeFilter) => DeleteByFilter(nodeFilter, null);
        public void DeleteByPath(string path, IOperationsGroup grp) => Apply(s => s.Delete(path), grp);
        public void DeleteByParentPath(string pathToParent, IOperationsGroup grp)
        {
            Apply(s =>
            {
                var parent = Find(s.Root, pathToParent);
                if (parent != null)
                    foreach (var child in parent.Children)
                        s.Delete(Combine(pathToParent, child.Name));
            }, grp);
        }
        public void DeleteByFilter(IACNode nodeFilter, IOperationsGroup grp)
        {
            Apply(s =>
            {
                foreach (var child in Filter(s.Root, nodeFilter))
                    s.Delete(Combine(nodeFilter.Path, child.Name));
            }, grp);
        }

        public IACNode RetrieveByPath(string path) => RetrieveByPath(path, uint.MaxValue);
        public IACNode RetrieveByPath(string path, uint maxDepth)
        {
            return RetrieveByPathIfExists(path, maxDepth) ?? throw new ConfigServerException("No node at path " + path);
        }
        public IACNode RetrieveByPathIfExists(string path) => RetrieveByPathIfExists(path, uint.MaxValue);
        public IACNode RetrieveByPathIfExists(string path, uint maxDepth)
        {
            return Read(root => Copy(Find(root, path, out string canonical), canonical, maxDepth));
        }
        public ICollection<IACNode> RetrieveByParentPath(string pathToParent) => RetrieveByParentPath(pathToParent, uint.MaxValue);
        public ICollection<IACNode> RetrieveByParentPath(string pathToParent, uint maxDepth)
        {
            return Read(root => (Find(root, pathToParent, out string canonical)?.Children ?? new IACNode[0])
                .Select(child => Copy(child, Combine(canonical, child.Name), maxDepth)).ToList());
        }
        public ICollection<IACNode> RetrieveByFilter(IACNode nodeFilter)
        {
            return Read(root => Filter(root, nodeFilter)
                .Select(child => Copy(child, Combine(nodeFilter.Path, child.Name), uint.MaxValue)).ToList());
        }

        static IEnumerable<IACNode> Filter(IACNode root, IACNode nodeFilter)
        {
            if (nodeFilter == null) throw new ArgumentNullException(nameof(nodeFilter));
            var parent = Find(root, nodeFilter.Path);
            if (parent == null)
                return new IACNode[0];
            return parent.Children.Where(child =>
                (string.IsNullOrEmpty(nodeFilter.NodeType) || string.Equals(child.NodeType, nodeFilter.NodeType, StringComparison.OrdinalIgnoreCase))
                && nodeFilter.AttributesDict.Values.All(a => child.CheckAttribute(a.Name) is IACNodeAttribute c && SameValue(c, a))).ToList();
        }

        internal static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string Normalize(string path) => "\\" + string.Join("\\", Split(path));

        static string Combine(string path, string name) => Normalize(path + "\\" + name);

        static IACNode Find(IACNode root, string path) => Find(root, path, out _);

        /// <summary>The node at the path, and the path by the names of the nodes it passed.</summary>
        static IACNode Find(IACNode root, string path, out string canonical)
        {
            IACNode node = root;
            canonical = string.Empty;
            foreach (var step in Split(path))
            {
                if ((node = Child(node, step)) == null)
                    return null;
                canonical += "\\" + node.Name;
            }
            return node;
        }

        static readonly Regex Selector = new Regex(@"^ChildBy(Name|Type|GuidId)\('(.*)'\)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// One step of a path: a child's name, or a selector: ChildByName('n'), ChildByType('t') (the
        /// first child of that node type) or ChildByGuidId('g') (the child whose name is that Guid, in
        /// any format).
        /// </summary>
        static IACNode Child(IACNode parent, string step)
        {
            var match = Selector.Match(step);
            if (!match.Success)
                return parent.CheckChildByName(step);
            string kind = match.Groups[1].Value, value = match.Groups[2].Value;
            if (kind.Equals("Name", StringComparison.OrdinalIgnoreCase))
                return parent.CheckChildByName(value);
            if (kind.Equals("Type", StringComparison.OrdinalIgnoreCase))
                return parent.Children.FirstOrDefault(c => string.Equals(c.NodeType, value, StringComparison.OrdinalIgnoreCase));
            return Guid.TryParse(value, out Guid id)
                ? parent.Children.FirstOrDefault(c => Guid.TryParse(c.Name, out Guid name) && name == id)
                : null;
        }

        /// <summary>The name a node created for a path step gets: the step, or the selector's value.</summary>
        static string StepName(string step)
        {
            var match = Selector.Match(step);
            return match.Success ? match.Groups[2].Value : step;
        }

        /// <summary>A detached copy of a stored node that carries its store path, down to maxDepth levels of children.</summary>
        internal static IACNode Copy(IACNode stored, string path, uint maxDepth)
        {
            if (stored == null)
                return null;
            var names = Split(path);
            var copy = new ACNode(names.Length == 0 ? string.Empty : names[names.Length - 1], stored.NodeType) { Path = Normalize(path) };
            CopyContent(copy, stored, maxDepth);
            return copy;
        }

        static void CopyContent(IACNode target, IACNode source, uint depth)
        {
            foreach (var attribute in source.AttributesDict.Values)
                target.SetAttribute(attribute);
            if (depth == 0)
                return;
            foreach (var child in source.Children)
                CopyContent(string.IsNullOrEmpty(child.NodeType) ? target.AddChild(child.Name) : target.AddChild(child.Name, child.NodeType), child, depth - 1);
        }

        internal static bool SameValue(IACNodeAttribute a, IACNodeAttribute b)
        {
            return a.ValueType == b.ValueType && StructuralComparisons.StructuralEqualityComparer.Equals(a.Value, b.Value);
        }

        sealed class OperationsGroup : IOperationsGroup
        {
            internal readonly ConfigStore Store;
            internal readonly List<Action<Session>> Operations = new List<Action<Session>>();
            internal OperationsGroup(ConfigStore store) { Store = store; }
            public void Dispose()
            {
                var operations = Operations.ToArray();
                Operations.Clear();
                if (operations.Length > 0)
                    Store.Apply(operations);
            }
        }

        /// <summary>One locked pass over the tree: applies stores and deletes and notes what changed.</summary>
        internal sealed class Session
        {
            internal readonly IACNode Root;
            internal readonly List<KeyValuePair<EnumNodeModifyContent, KeyValuePair<string, IACNode>>> Changes =
                new List<KeyValuePair<EnumNodeModifyContent, KeyValuePair<string, IACNode>>>();

            internal Session(IACNode root) { Root = root; }

            void Report(EnumNodeModifyContent kind, string path, IACNode node)
            {
                Changes.Add(new KeyValuePair<EnumNodeModifyContent, KeyValuePair<string, IACNode>>(kind, new KeyValuePair<string, IACNode>(path, node)));
            }

            internal void Store(IACNode node, EnumStoreMode mode)
            {
                string[] names = Split(node.Path);
                if (names.Length == 0)
                    throw new ConfigServerException("A node is stored at a path below the root: " + node.Path);
                IACNode parent = Root;
                string path = string.Empty;
                bool parentIsNew = false;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    var next = Child(parent, names[i]);
                    if (next == null)
                    {
                        if ((mode & EnumStoreMode.CreatePath) == 0)
                            throw new ConfigServerException("No node at path " + path + "\\" + names[i]);
                        next = AddNew(parent, path, StepName(names[i]), null, parentIsNew);
                        parentIsNew = true;
                    }
                    parent = next;
                    path += "\\" + next.Name;
                }
                var target = Child(parent, names[names.Length - 1]);
                if (target != null && (mode & EnumStoreMode.FailIfExists) != 0)
                    throw new ConfigServerException("A node already stands at path " + node.Path);
                bool isNew = target == null;
                if (isNew)
                    target = AddNew(parent, path, StepName(names[names.Length - 1]), node.NodeType, parentIsNew);
                Write(target, path + "\\" + target.Name, node, (mode & EnumStoreMode.Replace) != 0, (mode & EnumStoreMode.NodeOnly) == 0, isNew);
            }

            IACNode AddNew(IACNode parent, string parentPath, string name, string nodeType, bool parentIsNew)
            {
                var child = string.IsNullOrEmpty(nodeType) ? parent.AddChild(name) : parent.AddChild(name, nodeType);
                Report(EnumNodeModifyContent.Created, parentPath + "\\" + name, child);
                if (parent != Root && !parentIsNew)
                    Report(EnumNodeModifyContent.Children, parentPath, parent);
                return child;
            }

            void Write(IACNode target, string path, IACNode source, bool replace, bool withChildren, bool isNew)
            {
                bool attributesChanged = false;
                if (!string.IsNullOrEmpty(source.NodeType) && source.NodeType != target.NodeType)
                {
                    target.NodeType = source.NodeType;
                    attributesChanged = true;
                }
                foreach (var attribute in source.AttributesDict.Values)
                {
                    var stored = target.CheckAttribute(attribute.Name);
                    if (stored == null || !SameValue(stored, attribute))
                    {
                        target.SetAttribute(attribute);
                        attributesChanged = true;
                    }
                }
                if (replace)
                    foreach (var name in target.AttributesDict.Keys.ToList())
                        if (source.CheckAttribute(name) == null)
                        {
                            target.DeleteAttribute(name);
                            attributesChanged = true;
                        }
                if (attributesChanged)
                    Report(EnumNodeModifyContent.Attributes, path, target);
                if (!withChildren)
                    return;
                foreach (var child in source.Children)
                {
                    var stored = target.CheckChildByName(child.Name);
                    bool childIsNew = stored == null;
                    if (childIsNew)
                        stored = AddNew(target, path, child.Name, child.NodeType, isNew);
                    Write(stored, path + "\\" + stored.Name, child, replace, true, childIsNew);
                }
                if (replace)
                    foreach (var stored in target.Children)
                        if (source.CheckChildByName(stored.Name) == null)
                            Remove(target, path, stored);
            }

            internal void Delete(string path)
            {
                string[] names = Split(path);
                if (names.Length == 0)
                    throw new ConfigServerException("The root cannot be deleted.");
                var parent = Find(Root, string.Join("\\", names.Take(names.Length - 1)), out string parentPath);
                var node = parent == null ? null : Child(parent, names[names.Length - 1]);
                if (node != null)
                    Remove(parent, parentPath.Length == 0 ? "\\" : parentPath, node);
            }

            void Remove(IACNode parent, string parentPath, IACNode node)
            {
                parentPath = parentPath == "\\" ? string.Empty : parentPath;
                ReportDeleted(parentPath + "\\" + node.Name, node);
                parent.RemoveChild(node);
                if (parent != Root)
                    Report(EnumNodeModifyContent.Children, parentPath, parent);
            }

            void ReportDeleted(string path, IACNode node)
            {
                Report(EnumNodeModifyContent.Deleted, path, node.CloneNode(true));
                foreach (var child in node.Children)
                    ReportDeleted(path + "\\" + child.Name, child);
            }
        }
    }
}
