/*
 * Keeps a user name and password for each container and item in a configuration node tree, and
 * runs every public call under the lock policy passed in. Each public method delegates to a
 * matching Impl method. That method fetches the item node with GetItemNode, disposes it when done,
 * and writes it back with StoreItemNode only when it changed. The account lives in a child node
 * named by CacheItem.AccountInfo.Name, which carries the user name and password as attributes. An
 * account counts as present only when both attributes exist.
 */
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Core;

public sealed class ConfigServerAccountCache : IAccountCache
{
    private static readonly ILockPolicy _classLockPolicy = new MonitorResourceLock();
    private readonly ILockPolicy _lockPolicy;
    private readonly IAccountsCacheNode _accountsCacheNode;

    public ConfigServerAccountCache(IAccountsCacheNode accountsCacheNode, ILockPolicy lockPolicy)
    {
        _lockPolicy = lockPolicy;
        _accountsCacheNode = accountsCacheNode;
    }

    public void SetAccount(string containerId, string itemValue, Account account)
    {
        Utils.ExecuteWithLock(_lockPolicy, delegate { SetAccountImpl(containerId, itemValue, account); });
    }

    public bool RemoveAccount(string containerId, string itemValue)
    {
        return Utils.ExecuteWithLock(_lockPolicy, () => RemoveAccountImpl(containerId, itemValue));
    }

    public Account TryGetAccount(string containerId, string itemValue)
    {
        return Utils.ExecuteWithLock(_lockPolicy, () => TryGetAccountImpl(containerId, itemValue));
    }

    private void SetAccountImpl(string containerId, string itemValue, Account account)
    {
        using IACNode iaCNode = _accountsCacheNode.GetItemNode(containerId, itemValue);

        // Skips the write and the StoreItemNode call when the stored account already matches; a
        // missing child or attribute counts as a mismatch, so the first save always stores.
        if (!CompareAccount(iaCNode, account))
        {
            AssignAccount(iaCNode, account);
            _accountsCacheNode.StoreItemNode(containerId, itemValue, iaCNode);
        }
    }

    private bool RemoveAccountImpl(string containerId, string itemValue)
    {
        bool result;

        using (IACNode iaCNode = _accountsCacheNode.GetItemNode(containerId, itemValue))
        {
            // With no stored account nothing changes, so the node is not written back and false is
            // returned; otherwise the result is whatever StoreItemNode reports.
            if (!RemoveAccountCacheNode(iaCNode))
            {
                return false;
            }

            result = _accountsCacheNode.StoreItemNode(containerId, itemValue, iaCNode);
        }

        return result;
    }

    private Account TryGetAccountImpl(string containerId, string itemValue)
    {
        Account result;
        using (IACNode iaCNode = _accountsCacheNode.GetItemNode(containerId, itemValue))
        {
            result = GetAccountFrom(iaCNode);
        }

        return result;
    }

    private Account GetAccountFrom(IACNode node)
    {
        Account result = null;

        // Returns null unless the child holds both attributes; a missing child, or a user name
        // without a password, both give null.
        if (node.ChildExists(CacheItem.AccountInfo.Name))
        {
            using IACNode childByName = node.GetChildByName(CacheItem.AccountInfo.Name);
            if (childByName.AttributeExists(CacheItem.AccountInfo.UserName))
            {
                if (!childByName.AttributeExists(CacheItem.AccountInfo.Password))
                {
                    return null;
                }

                result = new Account
                {
                    UserName = childByName.GetAttributeString(CacheItem.AccountInfo.UserName),
                    Password = childByName.GetAttributeString(CacheItem.AccountInfo.Password),
                };
            }
        }

        return result;
    }

    private bool CompareAccount(IACNode node, Account account)
    {
        bool result;

        if (!node.ChildExists(CacheItem.AccountInfo.Name))
        {
            result = false;
        }
        else
        {
            using (IACNode iaCNode = node.GetChildByName(CacheItem.AccountInfo.Name))
            {
                if (!iaCNode.AttributeExists(CacheItem.AccountInfo.UserName))
                {
                    result = false;
                }
                else if (!iaCNode.AttributeExists(CacheItem.AccountInfo.Password))
                {
                    result = false;
                }
                else
                {
                    // Both fields are compared ordinally and case-sensitively: a stored Bob
                    // against a new bob compares unequal, so SetAccountImpl rewrites the node.
                    result = string.CompareOrdinal(account.UserName, iaCNode.GetAttributeString(CacheItem.AccountInfo.UserName)) == 0 && string.CompareOrdinal(account.Password, iaCNode.GetAttributeString(CacheItem.AccountInfo.Password)) == 0;
                }
            }
        }

        return result;
    }

    private void AssignAccount(IACNode node, Account account)
    {
        // Creates the account child on the first save; later saves reuse it and overwrite both
        // attributes.
        if (!node.ChildExists(CacheItem.AccountInfo.Name))
        {
            node.AddChild(CacheItem.AccountInfo.Name, CacheItem.AccountInfo.Type);
        }

        using IACNode childByName = node.GetChildByName(CacheItem.AccountInfo.Name);
        childByName.SetAttribute(CacheItem.AccountInfo.UserName, account.UserName);
        childByName.SetAttribute(CacheItem.AccountInfo.Password, account.Password);
    }

    private bool RemoveAccountCacheNode(IACNode node)
    {
        if (!node.ChildExists(CacheItem.AccountInfo.Name))
        {
            return false;
        }

        // Removes the whole child, so the user name and password go together.
        node.RemoveChild(CacheItem.AccountInfo.Name);
        return true;
    }
}
