// The other half of the nullable-context attributes (net48's mscorlib has none): the fields that
// their constructors fill, as the compiler's own copies hold them.
namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableAttribute
    {
        public readonly byte[] NullableFlags;
    }

    internal sealed partial class NullableContextAttribute
    {
        public readonly byte Flag;
    }
}
