// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore.ConfigServer;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// What happened to a node. A store or delete reports, for each node it touches, one
    /// modification per kind: Created (the node appeared), Attributes (its own attributes changed,
    /// also when a new node comes with attributes),
    /// Children (a child was added or removed), Deleted (it was removed). Data carries a node's
    /// current content, sent at Start when the subscription asks for InitData.
    /// A subscription's mask selects the kinds it hears. The other names are the ones callers use.
    /// </summary>
    [Flags]
    public enum EnumNodeModifyContent : uint
    {
        Created = 1, Attributes = 2, Children = 4, Deleted = 8, Data = 16, All = 31,
        mcEditing = Created, eAdd = Created, E_NODE_CREATION = Created, MODIFY_ADDED = Created, mcAdded = Created,
        CHILD_NODES_ADDED = Created, CreateNewExternal = Created,
        mcData = Attributes, eModifyData = Attributes, AttributesModified = Attributes, MODIFY_CHANGED_ATTRIBUTES = Attributes,
        E_NODE_ATTRIBUTE_CHANGED = Attributes, mcAttributes = Attributes, OWN_ATTRIBUTES = Attributes, DEEP_ATTRIBUTES = Attributes,
        MaskAttributes = Attributes, NodeAttribs = Attributes, Modify = Attributes,
        SubnodeCreated = Children, MODIFY_CHANGED = Children, mcChild = Children,
        mcDeleting = Deleted, eDelete = Deleted, E_NODE_DROP = Deleted, MODIFY_DELETED = Deleted, mcDeleted = Deleted, CHILD_NODES_REMOVED = Deleted,
        AllContent = All, E_NODE_MODIFY_ALL = All, NodeAll = All, JUST_LEAF_NODE = All,
    }

    /// <summary>
    /// Which nodes a subscription hears of: the node at its path (Node), its direct children
    /// (Children), the node and any node below (Subtree); InitData sends the current content at Start.
    /// The other names are the ones callers use.
    /// </summary>
    [Flags]
    public enum EnumSubscribeOptions : uint
    {
        None = 0, Node = 1, Children = 2, Subtree = 4, InitData = 8,
        Single = Node, LOCAL_NODE_STORE = Node, OPT_SUBSCR_ATTRIBUTES = Node, PartSync = Node,
        IncludeChildren = Children, OPT_SUBSCR_CHILDREN = Children, Subnodes = Children, E_SUBSCRIBE_FIRST_LEAFS = Children,
        eSO_SubTreeSub = Children | Subtree, ssoSubtreeNodes = Children | Subtree, OPT_SUBSCR_CHILDREN_DEEP = Children | Subtree,
        soGrandChildrenChange = Subtree, LOCAL_NODE_MODIFY = Children | Subtree, AttribsUpdate = Children | Subtree,
        eChildrenOnly = Children | Subtree,
        soClient = Node | Children | Subtree, CREATED_MODIFIED_REMOVED = Node | Children | Subtree,
        eReadData = InitData, AttribsEq = None, eWantModifyContent = None,
    }

    /// <summary>Attribute mask of the five-argument CreateSubscription; it does not narrow what is heard.</summary>
    [Flags]
    public enum EnumSubscribeAttribMask : uint
    {
        None = 0, VoiceNotify = 1, DataUpdate = 2,
    }

    /// <summary>bInitialData is true for the content sent at Start (InitData), false for changes.</summary>
    public delegate void SubscriptionCallback_t(IConfigServerSubscription subscription, bool bInitialData, IEnumerable<ISubscribeModification> modifications);

    public interface ISubscribeModification
    {
        EnumNodeModifyContent ModifyMask { get; }
        string Path { get; }
        /// <summary>The node as it stands after the change (before it, for Deleted), with its subtree.</summary>
        IACNode ModifiedData { get; }
    }

    public interface IConfigServerSubscription
    {
        string Path { get; }
        event SubscriptionCallback_t Triggered;
        /// <summary>From now on changes are delivered, on the manager's thread.</summary>
        void Start();
    }

    public interface IConfigSubscriptionsMgr
    {
        IConfigServerSubscription CreateSubscription(EnumSubscribeOptions options, EnumNodeModifyContent content, string path, SubscriptionCallback_t callback = null);
        IConfigServerSubscription CreateSubscription(EnumSubscribeOptions options, EnumNodeModifyContent content, string path, uint attribMask, SubscriptionCallback_t callback);
        void RemoveSubscription(IConfigServerSubscription subscription);
    }

    public static class ConfigSubscriptionsMgrFactory
    {
        /// <summary>The manager of the data folder named now; one per folder in a process.</summary>
        public static IConfigSubscriptionsMgr GetInstance()
        {
            return ConfigSubscriptionsMgr.For(AuditCoreData.Folder);
        }
    }
}
