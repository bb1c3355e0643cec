namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// The type name read from the stream for a node.
    /// </summary>
    public class TypeInfo
    {
        public string Name { get; set; }
    }
}
