using System;
using System.IO;

// The parts of an Exchange item identity that IdentityParser reads (the types were not in the tree).
// The layout follows the Exchange Web Services item id: a codec byte (1 = run-length encoded), a
// storage kind byte, the length-prefixed mailbox identity, a processing byte, then the store id.

/// <summary>
/// Storage kind of an identity, as the byte after the codec marker gives it.
/// </summary>
internal enum RecordKind : byte
{
    Bind = 0,
    Default = 1,
    Delegate = 2,
    LogonOwner = 3,
    LogonOther = 4,
    Logon = 5
}

/// <summary>
/// The processing byte that follows the mailbox identity.
/// </summary>
internal enum ClassCategory : byte
{
    Normal = 0,
    Recurrence = 1,
    Series = 2
}

/// <summary>
/// Layout version of an identity.
/// </summary>
internal enum FormatVersion
{
    Version1 = 1
}

/// <summary>
/// The mailbox identity an item identity carries: an SMTP address or a mailbox GUID.
/// </summary>
internal sealed class IdentityValue
{
    private readonly string value;

    public IdentityValue(string value)
    {
        this.value = value;
    }

    public IdentityValue(Guid mailboxGuid)
    {
        value = mailboxGuid.ToString();
    }

    /// <summary>
    /// The mailbox GUID, or null when the identity names the mailbox by SMTP address.
    /// </summary>
    public string SharedMailboxGuid()
    {
        Guid guid;
        return Guid.TryParse(value, out guid) ? value : null;
    }

    public override string ToString()
    {
        return value;
    }
}

/// <summary>
/// Decodes the bytes after the codec marker into a stream.
/// </summary>
internal interface IBinaryExtractor
{
    MemoryStream CopySegment(Byte[] inputBuffer, int char1);
}

/// <summary>
/// The codec for identities that are not compressed: the bytes after the marker, as they are.
/// </summary>
internal sealed class RawCodec : IBinaryExtractor
{
    public MemoryStream CopySegment(Byte[] inputBuffer, int char1)
    {
        if (inputBuffer.Length - 1 > char1)
        {
            throw new Exception("stringTooLong");
        }
        return new MemoryStream(inputBuffer, 1, inputBuffer.Length - 1, false);
    }
}
