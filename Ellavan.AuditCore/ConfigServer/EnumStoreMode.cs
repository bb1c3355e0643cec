// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// How IConfigServer.Store writes a node at its path. The node itself is created when absent.
    /// Merge (0): the node's attributes are set over the stored ones (others stay) and its children
    /// are merged the same way, recursively (stored children it lacks stay).
    /// CreatePath: missing ancestors of the path are created; without it they must exist.
    /// Replace: the stored attributes and subtree become exactly the given ones.
    /// NodeOnly: only the node's own attributes are written; its stored children are untouched.
    /// FailIfExists: the store fails when a node already stands at the path.
    /// The other names are the ones callers use for these meanings.
    /// </summary>
    [Flags]
    public enum EnumStoreMode
    {
        Merge = 0, CreatePath = 1, Replace = 2, NodeOnly = 4, FailIfExists = 8,
        Default = Merge, DefaultWithChildren = Merge, MERGE = Merge, Update = Merge, UPDATE = Merge, smDefault = Merge,
        Recursive = Merge, Append = Merge, Retry = Merge,
        Create = CreatePath, CreateAll = CreatePath, Add = CreatePath, AddAndModify = CreatePath, AddOrUpdate = CreatePath,
        ModeInsertOrUpdate = CreatePath, smCreateOrUpdateAndSubscribe = CreatePath, RecursiveAndCreate = CreatePath, Update_tree = CreatePath,
        Overwrite = Replace, OverwriteNotMerge = Replace, smReplace = Replace,
        Snapshot = CreatePath | Replace, ShapshotAsBaseAndStoreBindings = CreatePath | Replace, FullStore = CreatePath | Replace,
        UpdateAttributes = NodeOnly, FailIfExist = FailIfExists,
    }
}
