/*
 * Internal structs whose fields follow the default sequential layout, for exchange with native
 * authorization calls, plus probe interfaces. IAccessProbeSource hands out an IAccessProbe.
 * IAccessEnumerable<T> adds an enumerator that is a probe and can also be released.
 */
using System;
using Ellavan.Common.EffectiveAccess;

internal interface IAccessProbe
{
    bool IsGranted();
    object GetResult();
    void Reset();
}

internal struct AccessRequest
{
    public AccessMask DesiredAccess;
    public IntPtr PrincipalSelfSid;
    public IntPtr ObjectTypeList;
    public uint ObjectTypeListLength;
    public IntPtr OptionalArguments;
}

internal interface IReleasable
{
    void Release();
}

/// <summary>
/// A 64-bit identifier split into two 32-bit halves.
/// </summary>
internal struct Luid
{
    public uint LowPart;
    public uint HighPart;
}

internal interface IAccessEnumerable<T> : IAccessProbeSource
{
    IAccessEnumerator<T> GetEnumerator();
}

internal interface IAccessEnumerator<T> : IAccessProbe, IReleasable
{
    /// <summary>
    /// Hides IAccessProbe.GetResult with a typed version, so implementers must supply both.
    /// </summary>
    new T GetResult();
}

internal struct AccessReply
{
    public uint ResultListLength;
    public IntPtr GrantedAccessMask;
    public IntPtr SaclEvaluationResults;
    public IntPtr Error;
}

internal struct ObjectTypeListEntry
{
    public ObjectTypeLevel Level;
    public ushort Reserved;
    public IntPtr ObjectType;
}

/// <summary>
/// A 64-bit file time split into low and high 32-bit words.
/// </summary>
internal struct FileTimeParts
{
    public uint LowDateTime;
    public uint HighDateTime;
}

internal struct SidAndAttributes
{
    public IntPtr Sid;
    public SidAttributes Attributes;
}

internal interface IAccessProbeSource
{
    IAccessProbe GetProbe();
}
