using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; 011's OmitObjectContainer in 029: rows and input holding a dot are
    /// skipped (Parse gives null), so only plain object names are omitted.
    /// </summary>
    public class OmitObjectContainer : BaseOmitContainer
    {
        public OmitObjectContainer(IEnumerable<string> items)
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
