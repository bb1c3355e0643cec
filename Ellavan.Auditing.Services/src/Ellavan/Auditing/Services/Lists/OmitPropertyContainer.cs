using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's InitialFilter makes an empty one when
    /// its list cannot be loaded; OmitContainersLoader fills one from a list). Rows and input are
    /// "type.property", split at the first dot; a row without a dot is a type alone.
    /// </summary>
    public class OmitPropertyContainer : BaseOmitContainer
    {
        public OmitPropertyContainer()
            : base(new string[0])
        {
        }

        public OmitPropertyContainer(IEnumerable<string> items)
            : base(items)
        {
        }

        protected override ContainerItem Parse(string data)
        {
            return ListsUtils.CreateContainerItem(data, false);
        }
    }
}
