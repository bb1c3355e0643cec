// Written from its caller (AttributeRowWriter.WriteValue, whose row goes out through
// EffectivePermissionsRowWriter2.FillRow as sequence, row, text): like EffectivePermissionsMapper's
// CreateEntry/Populate, one member creates the entry, the other fills it.
internal sealed class EntityFactory
{
    /// <summary>Creates an entry holding the property value as its source text.</summary>
    public EffectiveAccessEntry CreateEntry(string value)
    {
        EffectiveAccessEntry entry = new EffectiveAccessEntry();
        entry.SetSourceText(value);
        return entry;
    }

    /// <summary>The sequence number is the trustee's id, the row number the tracked attribute's id.</summary>
    public void Populate(EffectiveAccessEntry accessEntry, AccessEntry entry, TrackedObject trackedObject)
    {
        accessEntry.SetSequenceNumber(entry.PrincipalId());
        accessEntry.SetRowNumber(trackedObject.Id());
    }
}
