namespace Ellavan.Common.Services.Serialization.Primitivizer
{
    /// <summary>
    /// Type names that the binary deserializer gives to nodes (the names of the stream's kinds).
    /// </summary>
    public static class Primitive
    {
        public const string String = "String";
    }
}
