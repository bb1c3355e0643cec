/// <summary>
/// Base type for records that start with a header.
/// </summary>
internal abstract class RecordBase : SerializedValue
{
    /// <summary>
    /// Set by the reader before any field that depends on its values.
    /// </summary>
    private DualIntHolder header;

    public DualIntHolder GetHeader()
    {
        return this.header;
    }

    public void SetHeader(DualIntHolder value)
    {
        this.header = value;
    }
}
