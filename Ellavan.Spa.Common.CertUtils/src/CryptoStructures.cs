/*
 * Sequential-layout mirrors of native CryptoAPI and CNG structures used by the P/Invoke
 * declarations. Field order and types must match the native layouts exactly, because the marshaler
 * copies fields by position.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Single-field PKCS#1 padding info: the Unicode name of the hash algorithm behind the signed
/// digest.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct PaddingInfo
{
    public string AlgorithmId;
}

/// <summary>
/// Read from a certificate context pointer with Marshal.PtrToStructure; CertStore is the field the
/// enroller needs from it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CertContextStruct
{
    public int EncodingType;
    public IntPtr EncodedData;
    public int EncodedSize;
    public IntPtr CertInfo;
    public IntPtr CertStore;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal sealed class KeyProviderInfo
{
    public string ContainerName;
    public string ProviderName;
    public int ProviderType;
    public int Flags;
    public int ParamCount;
    public IntPtr ParamArray;
    public int KeySpec;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct ContainerInfo
{
    public string Container;
    public string Provider;
    public int Kind;
    public int Options;
}

internal struct ExtensionInfo
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string ObjectId;
    public bool Critical;
    public DataBlob Value;
}

internal struct KeyHandleInfo
{
    public int Flags;
    public IntPtr Handle;
}

/// <summary>
/// Size is the byte count of the buffer at Data, and that buffer must stay pinned while native code
/// reads it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal sealed class DataBlob
{
    public int Size;
    public IntPtr Data;
}

[StructLayout(LayoutKind.Sequential)]
internal sealed class SystemTime
{
    public ushort Year;
    public ushort Month;
    public ushort DayOfWeek;
    public ushort Day;
    public ushort Hour;
    public ushort Minute;
    public ushort Second;
    public ushort Milliseconds;
}
