namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; 011's CompositeOmitContainer in 029. Combines two omit lists: a union
    /// by default; with inverse set, anything in container2 is excluded from container1.
    /// </summary>
    public class CompositeOmitContainer : IOmitContainer
    {
        private readonly IOmitContainer container1;
        private readonly IOmitContainer container2;
        private readonly bool inverse;

        public CompositeOmitContainer(IOmitContainer container1, IOmitContainer container2, bool inverse = false)
        {
            this.container1 = container1;
            this.container2 = container2;
            this.inverse = inverse;
        }

        public bool Contains(string data)
        {
            if (!inverse)
                return container1.Contains(data) || container2.Contains(data);

            return !container2.Contains(data) && container1.Contains(data);
        }

        public bool Contains(string objectType, string objectProperty)
        {
            if (!inverse)
                return container1.Contains(objectType, objectProperty) || container2.Contains(objectType, objectProperty);

            return !container2.Contains(objectType, objectProperty) && container1.Contains(objectType, objectProperty);
        }
    }
}
