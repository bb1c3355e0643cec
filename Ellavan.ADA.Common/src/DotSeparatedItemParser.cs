/*
 * Parses container strings that contain no dot into omit-list rows and returns null for dotted
 * strings.
 */
using System;
using Ellavan.ADA.Common.EllavanLists;

#region OmitDomain Container
internal sealed class DotSeparatedItemParser : BaseOmitContainer {
    public DotSeparatedItemParser(System.Collections.Generic.IEnumerable<string> items)
        : base(items)
    {
    }

    protected override ContainerItem Parse(string container)
    {
        ContainerItem retValue = null;
        // A container with any dot is never parsed here.
        if (!container.Contains('.'.ToString()))
        {
            retValue = EllaVanListsUtils.ParseOmitListRow(container, false, true);
        }
        return retValue;
    }
}
#endregion
