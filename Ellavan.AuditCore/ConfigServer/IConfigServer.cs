// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore.ConfigServer;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// The configuration store: a tree of nodes addressed by backslash paths (@"\A\B"), shared by
    /// every program on the machine. A node is stored at its Path; a retrieved node is a copy that
    /// carries its path, so it can be changed and stored back.
    /// </summary>
    public interface IConfigServer
    {
        IOperationsGroup CreateGroup();
        void Store(IACNode node, EnumStoreMode mode);
        void Store(ICollection<IACNode> nodes, EnumStoreMode mode);
        void Store(IACNode node, EnumStoreMode mode, IOperationsGroup grp);
        void Store(ICollection<IACNode> nodes, EnumStoreMode mode, IOperationsGroup grp);
        void DeleteByPath(string path);
        void DeleteByParentPath(string pathToParent);
        void DeleteByFilter(IACNode nodeFilter);
        void DeleteByPath(string path, IOperationsGroup grp);
        void DeleteByParentPath(string pathToParent, IOperationsGroup grp);
        void DeleteByFilter(IACNode nodeFilter, IOperationsGroup grp);
        /// <summary>Throws ConfigServerException when no node stands at the path.</summary>
        IACNode RetrieveByPath(string path);
        IACNode RetrieveByPath(string path, uint maxDepth);
        /// <summary>Null when no node stands at the path.</summary>
        IACNode RetrieveByPathIfExists(string path);
        IACNode RetrieveByPathIfExists(string path, uint maxDepth);
        ICollection<IACNode> RetrieveByParentPath(string pathToParent);
        ICollection<IACNode> RetrieveByParentPath(string pathToParent, uint maxDepth);
        /// <summary>The children of the filter's Path whose attributes (and NodeType, when set) equal the filter's.</summary>
        ICollection<IACNode> RetrieveByFilter(IACNode nodeFilter);
    }

    /// <summary>Operations handed a group are held and applied together, in order, when the group is disposed.</summary>
    public interface IOperationsGroup : IDisposable
    {
    }

    public class ConfigServerException : Exception
    {
        public ConfigServerException(string message) : base(message) { }
    }

    public static class ConfigServerFactory
    {
        /// <summary>The store of the data folder named now (see AuditCoreData).</summary>
        public static IConfigServer GetInstance()
        {
            return new ConfigStore(AuditCoreData.Folder);
        }
    }
}
