/// <summary>
/// Holds four independent values (an element kind, a type code, a string label and a descriptor)
/// behind plain get/set pairs, with no validation or links between them, so callers may set them in
/// any order.
/// </summary>
internal sealed class SlotHolder
{
    private BinaryElementKind primaryNode;
    private PrimitiveTypeCode secondaryRecord;
    /// <summary>
    /// Stays null until SetLabel is called, and SetLabel stores null as readily as any other
    /// string.
    /// </summary>
    private string label;
    private Descriptor marker;

    public BinaryElementKind GetPrimaryNode()
    {
        return this.primaryNode;
    }

    /// <summary>
    /// Overwrites the previous value outright; nothing records whether a field was ever set.
    /// </summary>
    public void SetPrimaryNode(BinaryElementKind value)
    {
        this.primaryNode = value;
    }

    public PrimitiveTypeCode GetSecondaryRecord()
    {
        return this.secondaryRecord;
    }

    public void SetSecondaryRecord(PrimitiveTypeCode value)
    {
        this.secondaryRecord = value;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public Descriptor GetMarker()
    {
        return this.marker;
    }

    public void SetMarker(Descriptor value)
    {
        this.marker = value;
    }
}
