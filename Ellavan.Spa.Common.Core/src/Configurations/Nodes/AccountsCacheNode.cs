/*
 * Stores and looks up item nodes in an accounts cache kept in the configuration server, under a
 * storage node beneath the AccountsCache root. Each call builds a chain of obtain policies: the
 * containers node, then the container with the given id, then its items node, and finally the
 * child whose item-value attribute matches. That chain is handed to ACNodeChainToTarget together
 * with the cached storage root. The root is fetched lazily, created if missing, and fetched again
 * after any store that changed the cache, because invalidateTargetNode is set then.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
  using System;

  using Ellavan.AuditCore;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
  using Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers;

  public class AccountsCacheNode : IAccountsCacheNode
  {
    #region Static Fields
    private static readonly string AccountsCacheStorageName = e.ek(662715125);

    private static readonly string AccountsCacheRootPath = NodeExtensions.BuildPath(AccountsCache.Name, AccountsCacheStorageName);


    #endregion

    #region Fields

    /// <summary>
    /// Set after every successful write or removal so the next GetAccountsCacheNode call replaces
    /// the cached root.
    /// </summary>
    private bool invalidateTargetNode;

    private IACNode targetNode;

    private readonly IConfigServer configServer;
    #endregion

    public AccountsCacheNode(IConfigServer configServer)
    {
      this.configServer =
        configServer
        ??
        throw new ArgumentNullException(e.ek(662714888));
    }

    #region Public Methods and Operators

    /// <summary>
    /// Disposes the cached root but leaves the field set.
    /// </summary>
    public void Dispose()
    {
      IDisposable disposable = this.targetNode;
      if (disposable != null)
      {
        disposable.Dispose();
      }
    }

    /// <summary>
    /// An item node that carries more than its item-value attribute is written and true is
    /// returned. An empty or value-only node instead removes any stored entry, and the result tells
    /// whether something was actually removed.
    /// </summary>
    public bool StoreItemNode(
      string containerId,
      string itemValue,
      IACNode itemNode)
    {
      var nodesFinder = this.GetNodeChainFinder(containerId, itemValue);
      if (!AccountsCacheNode.ItemAttributesEqualTo(itemNode))
      {
        nodesFinder.SetTarget(itemNode, this.GetAccountsCacheNode());
        invalidateTargetNode = true;
        return true;
      }

      var result = nodesFinder.RemoveTarget(this.GetAccountsCacheNode());
      if (result)
      {
        // The cached root is invalidated only when the removal changed something.
        invalidateTargetNode = true;
      }

      return result;
    }

    public IACNode GetItemNode(
      string containerId,
      string itemValue)
    {
      var nodesFinder = this.GetNodeChainFinder(containerId, itemValue);
      return nodesFinder.GetTarget(this.GetAccountsCacheNode());
    }

    #endregion

    #region Methods

    /// <summary>
    /// The previous target is disposed before it is replaced, and the flag is cleared only after a
    /// new target has been assigned.
    /// </summary>
    private IACNode GetAccountsCacheNode()
    {
        if (this.invalidateTargetNode || this.targetNode == null)
        {
            using (var accountsCacheRootNode = new ResourceWrapper<IACNode>(this.configServer.RetrieveByPathIfExists(AccountsCacheRootPath),true))
            {
                this.targetNode?.Dispose();
                this.targetNode = accountsCacheRootNode.Get() == null ? (this.targetNode = this.CreateNodeAtStoragePath()) : accountsCacheRootNode.Detach();
            }

            this.invalidateTargetNode = false;
        }

        return this.targetNode;
    }

    /// <summary>
    /// The parent node is disposed by the using block, while the new child is returned to the
    /// caller, which becomes responsible for it.
    /// </summary>
    private IACNode CreateNodeAtStoragePath()
    {
        IACNode node;
        using (var parent = this.configServer.RetrieveByPath(AccountsCache.Name))
        {
            var newNode = parent.AddChild(AccountsCacheStorageName);
            this.configServer.Store(newNode, EnumStoreMode.Default);
            node = newNode;
        }

        return node;
    }

    private IACNodeChainToTarget GetNodeChainFinder(
      string containerId,
      string itemValue)
    {
      // The final step of the chain either creates a bare node carrying the item value or finds
      // the existing child with that value.
      var storageNodesFinderPolicy = new ACNodeObtainPolicy(
        () => CreateNodeWithAttribute(CacheItem.ItemValueAttribute, itemValue),
        itemsContainer => TryGetNodeFromContainerByAttribute(itemsContainer, CacheItem.ItemValueAttribute, itemValue));
      // Order matters: each policy runs against the node found by the one before it, from the root
      // down to the items node of the container.
      ACNodeObtainPolicy[] targetContainerFinderCollectionPolicies = new ACNodeObtainPolicy[]
      {
        new ACNodeObtainPolicy(
          () => ACNodeFactory.CreateNode(AccountsCache.Containers.Name),
          root =>
          {
            var result = root.TryGetChildByName(AccountsCache.Containers.Name);
            return result;
          }),
        new ACNodeObtainPolicy(
          () =>
          {
            var node = ACNodeFactory.CreateNode(
              containerId,
              AccountsCache.Containers.ChildrenType);
            return node;
          },
          containers =>
          {
            var result = containers.TryGetChildByName(containerId);
            return result;
          }),
        new ACNodeObtainPolicy(
          () => ACNodeFactory.CreateNode(AccountsCache.Containers.Items.Name, AccountsCache.Containers.Items.Type),
          containerContainer =>
          {
            var node = containerContainer.TryGetChildByName(AccountsCache.Containers.Items.Name);
            return node;
          })
      };
      var nodesFinder = new ACNodeChainToTarget(storageNodesFinderPolicy, targetContainerFinderCollectionPolicies, this.configServer);
      return nodesFinder;
    }

    private static IACNode CreateNodeWithAttribute(string attributeName, string itemValue)
    {
      var result = ACNodeFactory.CreateNode();
      result.SetAttribute(attributeName, itemValue);
      return result;
    }

    /// <summary>
    /// Scans the children in index order and returns the first whose attribute matches; returns
    /// null when no child matches or the parent has no children.
    /// </summary>
    private static IACNode TryGetNodeFromContainerByAttribute(IACNode parent, string attributeName, string itemValue)
    {
      var childNodeCount = parent.GetChildCount();
      for (uint childIndex = 0; childIndex < childNodeCount; childIndex++)
      {
        using (var child = parent.GetChildByIndex(childIndex))
        {
          if (child != null && child.AttributeExists(attributeName))
          {
            // The comparison is ordinal and ignores case, so "ABC" matches a stored "abc".
            if (string.Compare(itemValue, child.GetAttributeString(attributeName), StringComparison.OrdinalIgnoreCase) == 0)
            {
              // A copy is returned because the child itself is disposed when the using block ends.
              return child.ShallowCopy();
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns true for an empty node, or for a node with no children whose only attribute is the
    /// item value; a node with any child returns false.
    /// </summary>
    private static bool ItemAttributesEqualTo(IACNode itemNode)
    {
      if (itemNode == null) throw new ArgumentNullException(e.ek(662715074));

      if (itemNode.IsEmpty()) return true;

      if (itemNode.GetChildCount() == 0)
        return itemNode.AttributesDict.Count == 1 && itemNode.AttributeExists(CacheItem.ItemValueAttribute);
      return false;
    }
#endregion
  }
}
