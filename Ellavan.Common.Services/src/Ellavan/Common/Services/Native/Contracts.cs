/*
 * Declares the Win32 interop used for logon, impersonation, process launch and low-level file
 * handling. It covers the P/Invoke signatures, the structs they marshal, and enums whose numbers
 * go straight to native code, so member order and values carry meaning. With SetLastError = true,
 * callers read the failure reason through Marshal.GetLastWin32Error right after the call. Raw
 * IntPtr handles returned here belong to the caller and are released with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Mirrors the native STARTUPINFO layout. A C# struct with no StructLayout attribute is laid out
/// sequentially, so the field order is the native order. StructSize must be set to the marshaled
/// size before the struct is passed.
/// </summary>
internal struct ProcessStartupInfo
{
    public int StructSize;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string Reserved;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string Desktop;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string Title;
    public int X;
    public int Y;
    public int XSize;
    public int YSize;
    public int XCountChars;
    public int YCountChars;
    public int FillAttribute;
    public int Flags;
    public short ShowWindow;
    public short ReservedDataLength;
    public IntPtr ReservedBlob;
    public IntPtr StdInputHandle;
    public IntPtr StdOutputHandle;
    public IntPtr StdErrorHandle;
}

/// <summary>
/// Filled by CreateProcessWithLogonW; the caller closes both handles with CloseHandle.
/// </summary>
internal struct ProcessInformation
{
    public IntPtr ProcessHandle;
    public IntPtr ThreadHandle;
    public int ProcessId;
    public int ThreadId;
}

internal interface ISecureFileOpener
{
    FileStream CreateFileStream(string path, FileSecurity fileSecurity);
}

namespace Ellavan.Common.Services.Native
{
    /// <summary>
    /// Used with FileRenameInfo. CharSet.Unicode makes FileName UTF-16, and FileNameLength gives
    /// the length of the name in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FILE_RENAME_INFO
    {
        public bool ReplaceIfExists;
        public IntPtr RootDirectory;
        public uint FileNameLength;

        [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 1)]
        public string FileName;
    }

    /// <summary>
    /// With default bool marshaling, DeleteFile is a 4-byte BOOL. Setting it to true through
    /// FileDispositionInfo marks the open file for deletion once its last handle closes.
    /// </summary>
    public struct FILE_DISPOSITION_INFO
    {
        public bool DeleteFile;
    }

    public struct FILE_BASIC_INFO
    {
        public long CreationTime;
        public long LastAccessTime;
        public long LastWriteTime;
        public long ChangeTime;
        public uint FileAttributes;
    }

    /// <summary>
    /// Members take implicit values counting up from 0, in the native FILE_INFO_BY_HANDLE_CLASS
    /// order. For example, FileRenameInfo is 3 and FileDispositionInfo is 4, so inserting or
    /// reordering members changes what the native call receives.
    /// </summary>
    public enum FileInformationClass
    {
        FileBasicInfo,
        FileStandardInfo,
        FileNameInfo,
        FileRenameInfo,
        FileDispositionInfo,
        FileAllocationInfo,
        FileEndOfFileInfo,
        FileStreamInfo,
        FileCompressionInfo,
        FileAttributeTagInfo,
        FileIdBothDirectoryInfo,
        FileIdBothDirectoryRestartInfo,
        FileIoPriorityHintInfo,
        FileRemoteProtocolInfo,
        FileFullDirectoryInfo,
        FileFullDirectoryRestartInfo,
        FileStorageInfo,
        FileAlignmentInfo,
        FileIdInfo,
        FileIdExtdDirectoryInfo,
        FileIdExtdDirectoryRestartInfo
    }

    /// <summary>
    /// Overlays both info structs at offset 0, so one buffer can be marshaled as either one. Its
    /// size is that of the larger FILE_BASIC_INFO, and writing one member overwrites the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FileInformation
    {
        [FieldOffset(0)]
        public FILE_BASIC_INFO FILE_BASIC_INFO;

        [FieldOffset(0)]
        public FILE_DISPOSITION_INFO FILE_DISPOSITION_INFO;
    }

    /// <summary>
    /// Values pass unchanged as the CreateFile access mask; ReadWrite is Read | Write, 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum FileAccessRighs
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Delete = 0x10000
    }

    public static class NativeApi
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool ImpersonateLoggedOnUser(IntPtr handle);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingTokenHandle, int sec_impersonation_level, ref IntPtr duplicateTokenHandle);
        
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool RevertToSelf();

        /// <summary>
        /// Binds to the LogonUserFix entry in CoreInterfaces.dll, not to advapi32.dll. On success
        /// phToken receives a token handle that the caller must close. The int arguments take
        /// LogonType and LogonProvider values.
        /// </summary>
        [DllImport("CoreInterfaces.dll", EntryPoint = "LogonUserFix", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken);
                                           
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool SetFileInformationByHandle(SafeHandle hFile, FileInformationClass FileInformationClass, IntPtr lpFileInformation, int dwBufferSize);

        /// <summary>
        /// Returns a raw handle, which is INVALID_HANDLE_VALUE (-1) rather than zero on failure, so
        /// callers test for -1 before using it. The enum arguments are marshaled as 32-bit unsigned
        /// values.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateFile(
          [In, MarshalAs(UnmanagedType.LPTStr)] string fileName,
          [In, MarshalAs(UnmanagedType.U4)] FileAccessRighs desiredAccess,
          [In, MarshalAs(UnmanagedType.U4)] FileShare shareMode,
          [In] IntPtr securityAttributes, //optional SECURITY_ATTRIBUTES struct or IntPtr.Zero
          [In, MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
          [In, MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
          [In] IntPtr templateFile); //A valid handle to a template file with the GENERIC_READ access right
          
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CreateProcessWithLogonW(
            /* In     */ String lpUsername,
            /* In_Opt */ String lpDomain,
            /* In     */ String lpPassword,
            /* In     */ UInt32 dwLogonFlags,
            /* In_Opt */ String lpApplicationName,
            /* InOut_Opt */ String lpCommandLine,
            /* In     */ UInt32 dwCreationFlags,
            /* In_Opt */ IntPtr lpEnvironment,
            /* In_Opt */ String lpCurrentDirectory,
            /* In     */ ref ProcessStartupInfo lpStartupInfo,
            /* Out    */ out ProcessInformation lpProcessInformation);
                
        [DllImport("Kernel32.dll",SetLastError=true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll",SetLastError=true)]
        internal static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);

        [DllImport("Kernel32.dll",SetLastError = true)]
        internal static extern bool TerminateProcess(IntPtr hProcess, UInt32 uExitCode);
       
        /// <summary>
        /// While the process is still running, this reports STILL_ACTIVE instead of a real exit
        /// code.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr handle, out int exitCode);
        

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0
        }

        /// <summary>
        /// Members without a value continue from the one before: LOGON32_LOGON_NETWORK is 3, BATCH
        /// 4 and SERVICE 5, and after UNLOCK = 7 come NETWORK_CLEARTEXT at 8 and NEW_CREDENTIALS at
        /// 9.
        /// </summary>
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK,
            LOGON32_LOGON_BATCH,
            LOGON32_LOGON_SERVICE,
            LOGON32_LOGON_UNLOCK = 7,
            LOGON32_LOGON_NETWORK_CLEARTEXT,
            LOGON32_LOGON_NEW_CREDENTIALS
        }

        /// <summary>
        /// SECURITY_IMPERSONATION_LEVEL values.
        /// </summary>
        public enum SecurityImpersonationLevel
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }
    }
}
