namespace Ellavan.Common.AzureApi.JSON
{
    /// <summary>
    /// Kind of a JSON node; ValueTypeInvalid is the default value.
    /// </summary>
    public enum JsonValueType
    {
        // Default constructor
        ValueTypeInvalid,

        // Simple values
        ValueTypeSimple,

        // Compound values
        ValueTypeObject,
        ValueTypeArray
    }
}
