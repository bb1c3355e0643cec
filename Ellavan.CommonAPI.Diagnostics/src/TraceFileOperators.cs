/*
 * Opens a trace file for writing at its end, or creates it with the given FileSecurity when no
 * file exists there, through two ITraceFileOperator implementations. The native opener first
 * resolves the path to a full extended-length form. It then checks for an existing non-directory
 * entry and calls CreateFileW. For a new file the call carries a SECURITY_ATTRIBUTES block holding
 * the binary security descriptor. The handle is wrapped in a write-only FileStream positioned at
 * the end. The standard opener takes the same steps through File.Exists, File.Open in Append mode
 * and the FileStream constructor that accepts a FileSecurity.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;

internal sealed class NativeTraceFileOpener : ITraceFileOperator
{
    public FileStream OpenTraceFile(string fileName, FileSecurity fileSecurity)
    {
        fileName = NormalizeUncPath(fileName);

        // A directory at the path counts as absent, so it falls through to the creation branch.
        if (IsCreatedFileExists(fileName))
            return OpenExistedFile(fileName);
        return CreatedFileWithSecurity(fileName, fileSecurity);
    }

    private static bool IsCreatedFileExists(string fileName)
    {
        NativeAPI.WIN32_FILE_ATTRIBUTE_DATA fileData = new NativeAPI.WIN32_FILE_ATTRIBUTE_DATA();
        // The previous error mode is saved and restored in finally, so the change only covers this
        // one query.
        uint oldFlags = NativeAPI.SetErrorMode(1u);
        try
        {
            // A zero result from GetFileAttributesExW, such as for a missing path, is reported as
            // no file.
            if (NativeAPI.GetFileAttributesExW(fileName, 0, ref fileData) > 0)
            {
                return (fileData.fileAttributes & (uint)FileAttributes.Directory) == 0;
            }
            return false;
        }
        finally
        {
            NativeAPI.SetErrorMode(oldFlags);
        }
    }

    private static FileStream OpenExistedFile(string fileName)
    {
        string filePath = fileName;
        // No security attributes are passed here, so fileSecurity only takes effect when a file is
        // created.
        return CreateFile(filePath, 3u, IntPtr.Zero);
    }

    private static FileStream CreatedFileWithSecurity(string fileName, FileSecurity fileSecurity)
    {
        NativeAPI.SECURITY_ATTRIBUTES sa = new NativeAPI.SECURITY_ATTRIBUTES();
        // nLength must hold the struct size before marshaling, and it also sizes the unmanaged
        // block below.
        sa.nLength = (uint)Marshal.SizeOf(sa);

        // SECURITY_ATTRIBUTES carries only a pointer, so the descriptor bytes are copied into
        // unmanaged memory.
        byte[] securityDescBytes = fileSecurity.GetSecurityDescriptorBinaryForm();
        IntPtr securityDescPtr = IntPtr.Zero;
        IntPtr saPtr = IntPtr.Zero;

        try
        {
            saPtr = Marshal.AllocHGlobal((int)sa.nLength);
            securityDescPtr = Marshal.AllocHGlobal(securityDescBytes.Length);
            Marshal.Copy(securityDescBytes, 0, securityDescPtr, securityDescBytes.Length);
            sa.lpSecurityDescriptor = securityDescPtr;
            // false because saPtr is fresh memory with no earlier structure to release.
            Marshal.StructureToPtr(sa, saPtr, false);
            // Both unmanaged blocks are only needed during CreateFileW, so finally frees them
            // whether it returns or throws.
            return CreateFile(fileName, 1u, saPtr);
        }
        finally
        {
            if (securityDescPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(securityDescPtr);
                securityDescPtr = IntPtr.Zero;
            }
            if (saPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(saPtr);
                saPtr = IntPtr.Zero;
            }
        }
    }

    private static FileStream CreateFile(string fileName, uint flags, IntPtr securityAttributes)
    {
        string filePath = fileName;
        const uint desiredAccess = 6;
        const uint shareMode = 5;

        var h = new SafeFileHandle(NativeAPI.CreateFileW(filePath, desiredAccess, shareMode, securityAttributes, flags, 128, IntPtr.Zero), true);

        // The parameterless Win32Exception takes the last Win32 error code from the failed open.
        if (h.IsInvalid)
            throw new Win32Exception();

        FileStream fs = new FileStream(h, FileAccess.Write);
        // Writes then append after any existing content instead of overwriting it.
        fs.Seek(0, SeekOrigin.End);
        return fs;
    }

    private static string NormalizeUncPath(string filePath)
    {
        const string uncStart = @"\\?\";
        string result = filePath;

        var buffer = new System.Text.StringBuilder(32 * 1024);
        IntPtr ptrToFileParts = IntPtr.Zero;
        var length = NativeAPI.GetFullPathNameW(result, (uint)buffer.Capacity, buffer, ref ptrToFileParts);

        // If GetFullPathNameW fails, the caller's path is used unchanged.
        if (length == 0)
            return filePath;

        result = buffer.ToString();
        // C:\logs\t.log becomes \\?\C:\logs\t.log, \\srv\share\t.log becomes
        // \\?\UNC\srv\share\t.log, and a path already prefixed is kept.
        if (!result.StartsWith(uncStart))
            result = result.StartsWith(@"\\") ? @"\\?\UNC\" + result.Substring(2) : uncStart + result;
        return result;
    }
}

internal sealed class StandardTraceFileOpener : ITraceFileOperator
{
    public FileStream OpenTraceFile(string fileName, FileSecurity fileSecurity)
    {
        var filePath = fileName;
        return OpenOrCreateFile(filePath, fileSecurity);
    }

    private static FileStream CreateFileWithSecurity(string filePath, FileSecurity fileSecurity)
    {
        // FileMode.Create applies fileSecurity at creation, and Read|Delete sharing lets other
        // processes read or delete the file while it is open.
        return new FileStream(filePath, FileMode.Create, FileSystemRights.FullControl, FileShare.Read | FileShare.Delete, 4096, FileOptions.None, fileSecurity);
    }

    private static FileStream OpenOrCreateFile(string filePath, FileSecurity fileSecurity)
    {
        if (File.Exists(filePath))
            return File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete);

        return CreateFileWithSecurity(filePath, fileSecurity);
    }
}
