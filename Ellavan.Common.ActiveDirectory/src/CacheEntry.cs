/// <summary>
/// Holds a named, versioned byte payload and compares two of them. They match when name and version
/// are equal and both payloads are null or hold the same bytes in the same order.
/// </summary>
internal sealed class KeyedValue
{
    public string Name;
    public int Version;
    public ByteBlob Content;

    public KeyedValue(string uuid, int index, ByteBlob range)
    {
        Name = uuid;
        Version = index;
        Content = range;
    }

    public bool Matches(KeyedValue other)
    {
        bool result = true;

        // Name.Equals compares ordinally and case-sensitively, and a null other.Name throws.
        // Example: version 3 with {1,2} matches version 3 with {1,2}, but {1,2} against {1,2,0}
        // fails.
        if (!other.Name.Equals(Name) || other.Version != Version)
            result = false;
        else if ((Content != null) && (other.Content == null) ||
            (Content == null) && (other.Content != null) ||
            (Content != null) && (other.Content != null) && !Content.ContentEquals(other.Content))
            result = false;

        return result;
    }
}

internal sealed class ByteBlob
{
    public byte[] Bytes;

    public ByteBlob(byte[] position)
    {
        Bytes = position;
    }

    public byte[] GetBytes()
    {
        return Bytes;
    }

    public bool ContentEquals(ByteBlob other)
    {
        bool result = true;

        // Differing lengths fail at once; equal lengths are compared byte by byte, stopping at the
        // first mismatch.
        if (Bytes.Length == other.Bytes.Length)
        {
            for (int i = 0; i < Bytes.Length; i++)
            {
                if (Bytes[i] != other.Bytes[i])
                {
                    result = false;
                    break;
                }
            }
        }
        else
            result = false;

        return result;
    }
}
