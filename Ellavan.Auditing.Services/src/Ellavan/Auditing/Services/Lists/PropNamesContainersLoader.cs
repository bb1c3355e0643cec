namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its callers (102, 111) in the shape of 011's
    /// ContainerLoader2. Reads "key;name" rows of a list file; a missing file gives no names.
    /// </summary>
    public static class PropNamesContainersLoader
    {
        public static ObjectNameContainer LoadObjectContainer(string filePath)
        {
            return new ObjectNameContainer(ListsUtils.ReadListData(filePath));
        }

        /// <summary>
        /// Object rows first, "type.property" rows second; the first non-empty name wins.
        /// </summary>
        public static INameContainer LoadCompositeContainer(string filePath)
        {
            var data = ListsUtils.ReadListData(filePath);
            return new CompositeNameContainer(new INameContainer[] { new ObjectNameContainer(data), new DottedNameContainer(data) });
        }
    }
}
