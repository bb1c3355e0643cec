using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; 011's OmitPathContainer in 029: each row is one value, dots kept
    /// (operations such as "Add user.", account names, paths), '*' standing for any text.
    /// </summary>
    public class OmitPathContainer : BaseOmitContainer
    {
        public OmitPathContainer(IEnumerable<string> items)
            : base(items)
        {
        }

        protected override ContainerItem Parse(string data)
        {
            return ListsUtils.CreateContainerItem(data, true);
        }
    }
}
