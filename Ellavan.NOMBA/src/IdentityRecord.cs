/*
 * Carries the fields of one decoded identity record, filled by IdentityParser.ParseIdentity and
 * read by Parse, with plain get and set pairs and a public Category field.
 */
using System;

internal sealed class IdentityRecord
{
    private RecordKind kind;
    public ClassCategory Category;
    private Byte[] rawData;
    private Byte[] secondaryData;
    private IdentityValue identity;
    private int version;

    public IdentityRecord()
    {
        // The identity starts as a value built from a null string, so GetIdentity returns a
        // non-null object until SetIdentity is called with null.
        identity = new IdentityValue((string)null);
    }

    public Byte[] GetRawData()
    {
        return rawData;
    }

    public void SetRawData(Byte[] value)
    {
        rawData = value;
    }

    public Byte[] GetSecondaryData()
    {
        return secondaryData;
    }

    public void SetSecondaryData(Byte[] value)
    {
        secondaryData = value;
    }

    public IdentityValue GetIdentity()
    {
        return identity;
    }

    public void SetIdentity(IdentityValue value)
    {
        identity = value;
    }

    public int GetVersion()
    {
        return version;
    }

    public void SetVersion(int value)
    {
        version = value;
    }

    public RecordKind GetRecordKind()
    {
        return kind;
    }

    public void SetRecordKind(RecordKind value)
    {
        kind = value;
    }
}
