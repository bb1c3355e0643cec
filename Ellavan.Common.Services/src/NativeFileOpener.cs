/*
 * Opens a file for appending through direct Win32 calls and returns a write-only FileStream
 * positioned at its end. The name is first resolved to a full path with the long-path prefix. A
 * path naming an existing non-directory is opened as is; otherwise a new file is created, with the
 * given security descriptor attached when one is supplied. Both cases go through one CreateFileW
 * wrapper whose failures surface as Win32Exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Text;

internal sealed class NativeFileOpener : ISecureFileOpener
{
    #region PInvoke Structs
    /// <summary>
    /// Mirrors the Win32 security attributes layout; Length must hold the struct size, and a zero
    /// InheritHandle keeps the handle from being inherited by child processes.
    /// </summary>
    public struct SecurityAttributes
    {
        public uint Length;
        public IntPtr SecurityDescriptor;
        public uint InheritHandle;
    }

    internal struct ByHandleFileInformation
    {
        internal uint FileAttributes;
        internal uint CreationTime;
        internal uint LastAccessTime;
        internal uint LastWriteTime;
        internal uint VolumeSerialNumber;
        internal uint FileSizeHigh;
        internal uint FileSizeLow;
        internal int NumberOfLinks;
        internal int FileIndexHigh;
    }

    #endregion


    #region PInvoke Methods
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
    internal static extern uint GetFileAttributesExW(string name, int fileInfoLevel, ref ByHandleFileInformation lpFileInformation);

    [DllImport("kernel32.dll")]
    internal static extern uint SetErrorMode(uint uMode);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateFileW
        (
            string filename,
            uint desiredAccess,
            uint shareMode,
            IntPtr attributes,
            uint creationDisposition,
            uint flagsAndAttributes,
            IntPtr templateFile
        );

    [DllImport("Kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern UInt32 GetFullPathNameW(
     string path,
     UInt32 dwLength,
     StringBuilder lpBuffer,
     ref IntPtr FilePart);

    #endregion

    const uint CREATE_NEW = 1;
    const uint OPEN_EXISTING = 3;

    /// <summary>
    /// If the file disappears between the check and the open, OPEN_EXISTING fails with a
    /// Win32Exception; likewise CREATE_NEW fails if the file appears in between.
    /// </summary>
    public FileStream CreateFileStream(string fileName, FileSecurity fileSecurity)
    {
        fileName = NativeFileOpener.TranslateFilename(fileName);
        if (DriveExists(fileName))
        {
            // The fileSecurity argument applies only to a new file; an existing file keeps its own.
            return OpenExistingFile(fileName);
        }
        else
        {
            return fileSecurity == null ? CreateNewFile(fileName) : CreateNewFile(fileName, fileSecurity);
        }
    }

    /// <summary>
    /// True only when the attributes can be read and the directory bit 0x10 is clear, so a missing
    /// path and a directory both give false and lead to creation.
    /// </summary>
    private static bool DriveExists(string fileName)
    {
        bool ret;
        NativeFileOpener.ByHandleFileInformation fileAttributeData = new NativeFileOpener.ByHandleFileInformation();
        uint oldMode = SetErrorMode(1);       // disable error popups.
        try
        {
            ret = ((GetFileAttributesExW(fileName, 0, ref fileAttributeData) > 0) && ((fileAttributeData.FileAttributes & 0x10) == 0));
        }
        finally
        {
            // The process-wide error mode is restored even if the call throws.
            SetErrorMode(oldMode);
        }
        return ret;
    }

    /// <summary>
    /// Will convert a path such as c:\dir\file.txt into \\?\c:\dir\file.txt
    /// This enables the use of paths greater than MAX_PATH characters
    /// </summary>
    /// <param name="fileName">The filename</param>
    /// <returns>The filename with a \\?\ prefix</returns>
    private static string TranslateFilename(string fileName)
    {
        // 32768 characters covers the longest path Win32 accepts for prefixed names.
        StringBuilder fullPath = new StringBuilder(32768);
        IntPtr filePart = IntPtr.Zero;
        // A zero return means resolution failed, and the name is then passed on unresolved and
        // unprefixed.
        if (GetFullPathNameW(fileName, (UInt32)fullPath.Capacity, fullPath, ref filePart) == 0)
        {
            return fileName;
        }
        // The name is resolved first, then prefixed; one that already carries the prefix is not
        // prefixed a second time, and a UNC name takes the \\?\UNC\ form.
        string prefixedFileName = fullPath.ToString();
        // For example, relative logs\a.txt with current directory C:\app becomes
        // \\?\C:\app\logs\a.txt.
        if (!prefixedFileName.StartsWith("\\\\?\\"))
        {
            // For example, \\srv\share\a.txt becomes \\?\UNC\srv\share\a.txt.
            prefixedFileName = prefixedFileName.StartsWith("\\\\") ? "\\\\?\\UNC\\" + prefixedFileName.Substring(2) : "\\\\?\\" + prefixedFileName;
        }
        return prefixedFileName;
    }

    private static FileStream CreateNewFile(string fileName)
    {
        return OpenFile(fileName, CREATE_NEW, IntPtr.Zero);
    }

    private static FileStream CreateNewFile(string fileName, FileSecurity fileSecurity)
    {
        // CreateFileW takes the attributes by pointer, so the struct and the descriptor bytes it
        // points to are both copied into unmanaged memory.
        NativeFileOpener.SecurityAttributes secAttrs = new NativeFileOpener.SecurityAttributes();
        secAttrs.Length = (uint)Marshal.SizeOf(secAttrs);
        byte[] fileSecurityBytes = fileSecurity.GetSecurityDescriptorBinaryForm();

        IntPtr unmanagedSecAttrs = IntPtr.Zero;
        IntPtr unmanagedFileSecurity = IntPtr.Zero;
        try
        {
            unmanagedSecAttrs = Marshal.AllocHGlobal((Int32)secAttrs.Length);
            unmanagedFileSecurity = Marshal.AllocHGlobal(fileSecurityBytes.Length);

            Marshal.Copy(fileSecurityBytes, 0, unmanagedFileSecurity, fileSecurityBytes.Length);
            secAttrs.SecurityDescriptor = unmanagedFileSecurity;

            // fDeleteOld is false because the block is freshly allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(secAttrs, unmanagedSecAttrs, false);
            return OpenFile(fileName, CREATE_NEW, unmanagedSecAttrs);
        }
        finally
        {
            // Both blocks are freed whether or not OpenFile throws; they are needed only while
            // CreateFileW runs.
            if (unmanagedFileSecurity != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(unmanagedFileSecurity);
                unmanagedFileSecurity = IntPtr.Zero;
            }
            if (unmanagedSecAttrs != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(unmanagedSecAttrs);
                unmanagedSecAttrs = IntPtr.Zero;
            }
        }
    }

    private static FileStream OpenFile(string fileName, uint creationDisposition, IntPtr securityAttributes)
    {
        // 6 is write data (2) plus append data (4), and 5 is share read (1) plus share delete (4),
        // so other handles may read or delete the file but not write it.
        const uint FILE_WRITE_DATA_AND_APPEND_DATA = 6;
        const uint FILE_SHARE_READ_AND_DELETE = 5;
        const uint FILE_ATTRIBUTE_NORMAL = 128;

        // With ownHandle true the SafeFileHandle, and so the returned stream, closes the handle
        // when disposed.
        SafeFileHandle handle = new SafeFileHandle(CreateFileW(
                fileName,
                FILE_WRITE_DATA_AND_APPEND_DATA,
                FILE_SHARE_READ_AND_DELETE,
                securityAttributes,
                creationDisposition,
                FILE_ATTRIBUTE_NORMAL,
                IntPtr.Zero),
            /*ownHandle*/true);

        if (handle.IsInvalid)
        {
            // The parameterless constructor reads the last Win32 error, which SetLastError on the
            // import keeps available.
            throw new Win32Exception();
        }

        FileStream result = new FileStream(handle, FileAccess.Write);
        // Seeking to the end makes writes append to an existing file; a new file stays at offset
        // zero.
        result.Seek(0L, SeekOrigin.End);
        return result;
    }

    private static FileStream OpenExistingFile(string fileName)
    {
        return OpenFile(fileName, OPEN_EXISTING, IntPtr.Zero);
    }

}
