/*
 * Tags the type of a value, with Undefined as zero; inside this namespace the bare name ValueType
 * resolves to this enum, not System.ValueType.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public enum ValueType
    {
        Undefined,
        String,
        Int32,
        Guid,
        GroupType
    }
}
