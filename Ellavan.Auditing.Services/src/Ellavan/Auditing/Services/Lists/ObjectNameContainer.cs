using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written in the shape of 011's NameObjectContainer (which 029 cannot
    /// reference): rows holding a dot are object.property rows and give null, so only plain
    /// object rows become names.
    /// </summary>
    public class ObjectNameContainer : BaseNameContainer
    {
        public ObjectNameContainer(IDictionary<string, string> items)
            : base(items)
        {
        }

        protected override ContainerItem Parse(string data)
        {
            ContainerItem parsedItem = null;

            if (!data.Contains("."))
            {
                parsedItem = ListsUtils.CreateContainerItem(data, false);
            }

            return parsedItem;
        }
    }
}
