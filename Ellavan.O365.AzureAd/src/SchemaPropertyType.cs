namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// The value types a schema property can have. Single values and collections are kept as
    /// separate cases.
    /// </summary>
    public enum SchemaPropertyType
    {
        Boolean,
        String,
        StringCollection,
        DateTimeOffset,
        Int32,
        Collection
    }
}
