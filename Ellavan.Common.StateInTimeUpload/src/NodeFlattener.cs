/*
 * Turns a Node tree into a flat pre-order list of HierarchyItems, each with one EntryRow of start
 * and end positions. One counter, passed by reference through the recursion, moves by step on
 * entering and on leaving each node, so a node's range encloses every descendant's range. A sealed
 * node passes its sealed status down, so it and all nodes below it also get a sealed start.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System;
using System.Collections.Generic;


#pragma warning disable ASPARTOF_INLINE2 // Disable __AsParameterGetInlined2 warnings in this file


sealed class NodeFlattener
{
    private int step;

    public NodeFlattener(int step = 1)
    {
        this.step = step;
    }

    internal IEnumerable<HierarchyItem> Flatten(Ellavan.Common.StateInTimeUpload.Node node)
    {
        List<HierarchyItem> list = new List<HierarchyItem>();
        Flatten(node, 0L, list);
        return list;
    }

    private void Flatten(Ellavan.Common.StateInTimeUpload.Node node, long position, List<HierarchyItem> items)
    {
        Flatten(node, ref position, items, node.Sealed);
    }

    /// <summary>
    /// With step 1, a root with one child gets start 1, the child 2 and end 3, and the root end 4;
    /// the item is listed before its children, but its row is attached only after them.
    /// </summary>
    private void Flatten(Ellavan.Common.StateInTimeUpload.Node node, ref long position, List<HierarchyItem> items, bool isSealed)
    {
        position += step;
        HierarchyItem item = CreateItem(node);
        EntryRow row = new EntryRow();
        row.SetStart(position);
        EntryRow entry = row;
        if (isSealed)
        {
            entry.SetSealedStart(position);
        }
        items.Add(item);
        foreach (Ellavan.Common.StateInTimeUpload.Node child in node.Children)
        {
            // Once a node is sealed, every node below it inherits the flag.
            Flatten(child, ref position, items, node.Sealed || isSealed);
        }
        position += step;
        entry.SetEnd(position);
        item.GetRows().Add(entry);
    }

    private static HierarchyItem CreateItem(Ellavan.Common.StateInTimeUpload.Node node)
    {
        HierarchyItem item = new HierarchyItem();
        item.SetGuid(node.Guid);
        item.SetType(node.Type);
        return item;
    }
}
