/*
 * Maps container items to legal-hold storage names. The constructor splits the key/value map into
 * exact keys, looked up by dictionary equality, and wildcard keys, matched by pattern. Resolve
 * tries the exact dictionary first, including fallbacks with '*' in place of the type or property,
 * and only then scans the wildcard entries in dictionary order, returning the first match.
 */
using System.Collections.Generic;
using System;
using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.Services.Text;

sealed class ContainerItemResolver
{
    private readonly Func<string, ContainerItem> _containerItemFactory;
    private readonly Dictionary<ContainerItem, string> _dataMapStorages = new Dictionary<ContainerItem, string>();
    private readonly Dictionary<ContainerItem, string> _ldapAttributesStorages = new Dictionary<ContainerItem, string>();

    internal ContainerItemResolver(IDictionary<String, String> allLegalHoldStorages, Func<string, ContainerItem> containerItemFactory)
    {
        _containerItemFactory = containerItemFactory;
        InitLegalHoldStorages(allLegalHoldStorages);
    }

    private void InitLegalHoldStorages(IDictionary<string, string> allLegalHoldStorages)
    {
        foreach (var pair in allLegalHoldStorages)
        {
            // Keys the factory cannot turn into an item (null) are skipped.
            var item = _containerItemFactory(pair.Key);
            if (item == null)
            {
                continue;
            }

            if (!(ListsUtils.HasWildcards(item.ObjectType) || ListsUtils.HasWildcards(item.PropertyName)))
            {
                // For duplicate exact items the first pair wins, but a duplicate wildcard item
                // makes Add throw.
                if (!_dataMapStorages.ContainsKey(item))
                    _dataMapStorages.Add(item, pair.Value);
            }
            else
            {
                _ldapAttributesStorages.Add(item, pair.Value);
            }
        }
    }

    private string FindLegalHoldStorage(ContainerItem item)
    {
        var container = new ContainerItem();
        string attributeStorage;

        // Fallback order when the exact item is missing: both parts '*', then a '*' type with the
        // same property, then the same type with a '*' property. With no property name only a '*'
        // type is tried.
        bool found = _dataMapStorages.TryGetValue(item, out attributeStorage);
        if (!found)
        {
            string wildcard = '*'.ToString();
            if (!string.IsNullOrEmpty(item.PropertyName))
            {
                container.PropertyName = wildcard;
                container.ObjectType = wildcard;
                found = _dataMapStorages.TryGetValue(container, out attributeStorage);

                if (!found)
                {
                    container.PropertyName = item.PropertyName;
                    container.ObjectType = wildcard;
                    found = _dataMapStorages.TryGetValue(container, out attributeStorage);
                }

                if (!found)
                {
                    container.PropertyName = wildcard;
                    container.ObjectType = item.ObjectType;
                    found = _dataMapStorages.TryGetValue(container, out attributeStorage);
                }
            }
            else
            {
                container.ObjectType = wildcard;
                found = _dataMapStorages.TryGetValue(container, out attributeStorage);
            }
        }

        // Null when every lookup fails, which sends Resolve on to the wildcard scan.
        return attributeStorage;
    }

    private string FindLegalHoldStorageByWildcard(ContainerItem item)
    {
        var itemFullName = item.ToString();

        foreach (var pair in _ldapAttributesStorages)
        {
            // Both the item and the pattern are compared through their ToString form.
            if (RegExHelper.IsInWildcards(itemFullName, pair.Key.ToString()))
            {
                return pair.Value;
            }
        }

        return null;
    }

    internal string Resolve(ContainerItem item)
    {
        // A null item yields an empty string, unlike an unmatched one, which yields null.
        if (item == null)
            return String.Empty;

        var result = FindLegalHoldStorage(item);

        return result ?? FindLegalHoldStorageByWildcard(item);
    }
}
