namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its callers (102, 111, 114) in the shape of 011's
    /// EllavanListFactory. Reads the keys of a list file (ListsUtils.ReadListRows); a missing
    /// file gives an empty list.
    /// </summary>
    public static class OmitContainersLoader
    {
        /// <summary>
        /// One value per row, dots kept, '*' wildcards.
        /// </summary>
        public static IOmitContainer LoadOmitContainer(string filePath)
        {
            return new OmitPathContainer(ListsUtils.ReadListKeys(filePath));
        }

        public static IOmitContainer LoadOmitPathContainer(string filePath)
        {
            return new OmitPathContainer(ListsUtils.ReadListKeys(filePath));
        }

        /// <summary>
        /// The same file read twice, as 011's LoadCompositeOmit: plain object rows and
        /// "type.property" rows, either one omitting.
        /// </summary>
        public static IOmitContainer LoadCompositeContainer(string filePath)
        {
            var keys = ListsUtils.ReadListKeys(filePath);
            return new CompositeOmitContainer(new OmitObjectContainer(keys), new OmitPropertyContainer(keys), false);
        }
    }
}
