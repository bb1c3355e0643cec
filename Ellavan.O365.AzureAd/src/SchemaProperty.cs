namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Pairs a schema property name with its type; neither value is checked, so null names pass
    /// through.
    /// </summary>
    public class SchemaProperty
    {
        public SchemaProperty(string name, SchemaPropertyType type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Name of the property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of property
        /// </summary>
        public SchemaPropertyType Type { get; set; }
    }
}
