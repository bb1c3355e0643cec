/*
 * Native algorithm identifier layout: an ANSI OID string followed by a parameters blob.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal sealed class AlgorithmIdentifier
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string ObjectId;

    public DataBlob Parameters;
}
