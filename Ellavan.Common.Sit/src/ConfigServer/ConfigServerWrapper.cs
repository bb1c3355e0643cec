/*
 * Implements IConfigServer by forwarding every call, with the same arguments, to another server,
 * and returns its results unchanged. Every member is virtual, so a subclass overrides only the
 * calls it wants to intercept and inherits plain pass-through for the rest. Behaviour on missing
 * paths, null arguments or failures is decided wholly by the wrapped server. The constructor
 * stores the target as given.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
namespace Ellavan.Common.Sit.ConfigServer
{
    public class ConfigServerWrapper : IConfigServer
    {
        /// <summary>
        /// Protected so subclasses can reach the wrapped server directly, bypassing their own
        /// overrides of these members.
        /// </summary>
        protected readonly IConfigServer target;
        public ConfigServerWrapper(IConfigServer target)
        {
            this.target = target;
        }
        public virtual IOperationsGroup CreateGroup()
        {
            return target.CreateGroup();
        }
        public virtual void Store(IACNode node, EnumStoreMode mode)
        {
            target.Store(node, mode);
        }
        public virtual void Store(ICollection<IACNode> nodes, EnumStoreMode mode)
        {
            target.Store(nodes, mode);
        }
        /// <summary>
        /// Overloads that take an IOperationsGroup pass it on unchanged; groups are created by the
        /// wrapped server through CreateGroup, so a group obtained from this wrapper belongs to the
        /// target.
        /// </summary>
        public virtual void Store(IACNode node, EnumStoreMode mode, IOperationsGroup grp)
        {
            target.Store(node, mode, grp);
        }
        public virtual void Store(ICollection<IACNode> nodes, EnumStoreMode mode, IOperationsGroup grp)
        {
            target.Store(nodes, mode, grp);
        }
        public virtual void DeleteByPath(string path)
        {
            target.DeleteByPath(path);
        }
        public virtual void DeleteByParentPath(string pathToParent)
        {
            target.DeleteByParentPath(pathToParent);
        }
        public virtual void DeleteByFilter(IACNode nodeFilter)
        {
            target.DeleteByFilter(nodeFilter);
        }
        public virtual void DeleteByPath(string path, IOperationsGroup grp)
        {
            target.DeleteByPath(path, grp);
        }
        public virtual void DeleteByParentPath(string pathToParent, IOperationsGroup grp)
        {
            target.DeleteByParentPath(pathToParent, grp);
        }
        public virtual void DeleteByFilter(IACNode nodeFilter, IOperationsGroup grp)
        {
            target.DeleteByFilter(nodeFilter, grp);
        }
        public virtual IACNode RetrieveByPath(string path)
        {
            return target.RetrieveByPath(path);
        }
        /// <summary>
        /// The maxDepth overloads are separate virtual members, so overriding the single-argument
        /// form does not intercept these.
        /// </summary>
        public virtual IACNode RetrieveByPath(string path, uint maxDepth)
        {
            return target.RetrieveByPath(path, maxDepth);
        }
        /// <summary>
        /// The IfExists variants are distinct entry points on the wrapped server, not built on
        /// RetrieveByPath here, so an override of one does not affect the other.
        /// </summary>
        public virtual IACNode RetrieveByPathIfExists(string path)
        {
            return target.RetrieveByPathIfExists(path);
        }
        public virtual IACNode RetrieveByPathIfExists(string path, uint maxDepth)
        {
            return target.RetrieveByPathIfExists(path, maxDepth);
        }
        public virtual ICollection<IACNode> RetrieveByParentPath(string pathToParent)
        {
            return target.RetrieveByParentPath(pathToParent);
        }
        public virtual ICollection<IACNode> RetrieveByParentPath(string pathToParent, uint maxDepth)
        {
            return target.RetrieveByParentPath(pathToParent, maxDepth);
        }
        public virtual ICollection<IACNode> RetrieveByFilter(IACNode nodeFilter)
        {
            return target.RetrieveByFilter(nodeFilter);
        }
    }
}
