using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's DiffQueryMatchingSchema). Names given
    /// to "type.property" rows, looked up by type and property with the same "*" fallbacks and
    /// wildcard patterns as the name containers. An empty one names nothing.
    /// </summary>
    public class ObjectPropertyContainer
    {
        private readonly ContainerItemResolver map;

        public ObjectPropertyContainer()
            : this(new Dictionary<string, string>())
        {
        }

        public ObjectPropertyContainer(IDictionary<string, string> items)
        {
            this.map = new ContainerItemResolver(items, data => ListsUtils.CreateContainerItem(data, false));
        }

        /// <summary>
        /// Null when no row names the pair.
        /// </summary>
        public string ItemName(string objectType, string propertyName)
        {
            return this.map.Resolve(new ContainerItem { ObjectType = objectType, PropertyName = propertyName });
        }
    }

    public static class ObjectPropertyContainerLoader
    {
        public static ObjectPropertyContainer LoadContainer(string filePath)
        {
            return new ObjectPropertyContainer(ListsUtils.ReadListData(filePath));
        }
    }
}
