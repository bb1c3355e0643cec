using System;
using Ellavan.ADA.Common.EllavanLists;

#region OmitDomain Container
internal sealed class DotSeparatedItemParser : BaseOmitContainer {
    protected override ContainerItem Parse(string container)
    {
        ContainerItem retValue = null;
        if (!container.Contains('.'.ToString()))
        {
            retValue = EllaVanListsUtils.ParseFilterContainer(container, false, true);
        }
        return retValue;
    }
}
#endregion
