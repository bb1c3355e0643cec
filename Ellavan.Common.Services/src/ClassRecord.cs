using System.Collections.Generic;

/// <summary>
/// Record holding a primitive type and the values read for it.
/// </summary>
internal sealed class ClassRecord : RecordBase
{
    /// <summary>
    /// Created once and never replaced; readers append through GetMembers, so the returned list is
    /// live.
    /// </summary>
    private readonly List<object> members = new List<object>();

    private PrimitiveTypeCode primitiveType;

    public PrimitiveTypeCode GetPrimitiveType()
    {
        return this.primitiveType;
    }

    public void SetPrimitiveType(PrimitiveTypeCode value)
    {
        this.primitiveType = value;
    }

    public List<object> GetMembers()
    {
        return this.members;
    }
}
