/*
 * Resolves an item name by asking a fixed list of name containers in turn, taking the first usable
 * answer.
 */
using Ellavan.Auditing.Services.Lists;
using System;
using System.Collections.Generic;

sealed class CompositeNameContainer : INameContainer
{
    private List<INameContainer> _nameContainers = new List<INameContainer>();

    public CompositeNameContainer(IEnumerable<INameContainer> namesContainers)
    {
        _nameContainers.AddRange(namesContainers);
    }

    public string ItemName(string itemObjectType)
    {
        foreach (INameContainer nc in _nameContainers)
        {
            String value = nc.ItemName(itemObjectType);
            // Null or empty answers fall through to the next container; the result is null when
            // none answers.
            if (String.IsNullOrEmpty(value))
                continue;
            return value;
        }

        return null;
    }
}
