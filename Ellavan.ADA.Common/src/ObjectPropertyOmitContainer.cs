/*
 * Omit container whose entries are "objectType:propertyName" lines, each parsed into a
 * ContainerItem.
 */
using Ellavan.ADA.Common.EllavanLists;
using System;
using System.Linq;

sealed class ObjectPropertyOmitContainer : BaseOmitContainer
{
    public ObjectPropertyOmitContainer(System.Collections.Generic.IEnumerable<string> items)
        : base(items)
    {
    }

    /// <summary>
    /// Returns null for a line without a colon or with fewer than two non-empty parts. Parts after
    /// the second are ignored, and "user::mail" gives user and mail.
    /// </summary>
    protected override ContainerItem Parse(string line)
    {
        if (!line.Contains(':'))
            return null;

        ContainerItem item = null;
        string[] parts = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 1)
        {
            item = new ContainerItem { ObjectType = parts[0], PropertyName = parts[1] };
        }
        return item;
    }
}
