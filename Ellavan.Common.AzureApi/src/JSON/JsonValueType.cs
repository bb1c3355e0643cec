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
        ValueTypeArray,

        // Added: the names the callers in 049, 101 and 102 read the same kinds under. A JSON null
        // is a value that holds nothing, as the default constructor makes; strings, numbers and
        // booleans are simple values.
        Null = ValueTypeInvalid,
        NULL = ValueTypeInvalid,
        Value = ValueTypeSimple,
        Atom = ValueTypeSimple,
        Text = ValueTypeSimple,
        String = ValueTypeSimple,
        BOOL = ValueTypeSimple,
        Node = ValueTypeObject,
        JsonNode = ValueTypeObject,
        Object = ValueTypeObject,
        Array = ValueTypeArray
    }
}
