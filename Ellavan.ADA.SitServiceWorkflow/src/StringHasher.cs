/*
 * Produces case-mapped copies of strings through the Windows LCMapStringEx call, and falls back to
 * the invariant culture's mapping when that call yields nothing. It also builds a 64-bit FNV-1a
 * hex hash of the lower-cased text. ToLower and ToUpper both go through LCMapSafe. LCMapSafe
 * serializes native calls on one lock because they all write into a single static output buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class StringHasher
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int LCMapStringEx([MarshalAs(UnmanagedType.LPWStr)] string localeName, uint flags, [MarshalAs(UnmanagedType.LPWStr)] string srcStr, int srcCount, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder normalizedStr, int normalizedStrSize, IntPtr versionInformation, IntPtr reserved, IntPtr sortHandle);

    /// <summary>
    /// Guards temp. Each native call and the read of its result happen inside this lock, so
    /// concurrent callers can't overwrite each other's output.
    /// </summary>
    private static object LockObject = new object();

    /// <summary>
    /// Shared output buffer that starts at capacity 2. It is grown on demand and never shrunk, so
    /// later calls reuse the larger capacity.
    /// </summary>
    static StringBuilder temp = new StringBuilder(2);

    static private string LCMapSafe(
        string s,
        string localeName,
        uint flags)
    {
        // Any exception, or a zero return for a reason other than a too-small buffer, ends in
        // null, and the callers then use the managed fallback.
        try
        {
            lock (LockObject)
            {
                int ret = LCMapStringEx(localeName, flags, s, s.Length, temp,
                    temp.Capacity, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                // Capacity doubles on each retry, for example 2, then 4, then 8, until the mapped
                // text fits; ret is the count of characters written.
                while (ret == 0 && Marshal.GetLastWin32Error() == 122)
                {
                    // Larger buffer needed
                    temp.EnsureCapacity(temp.Capacity * 2);

                    ret = LCMapStringEx(localeName, flags, s, s.Length, temp,
                        temp.Capacity, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }

                if (ret > 0)
                {
                    // Copies out only the ret characters written, while the lock is still held.
                    return temp.ToString(0, ret);
                }
            }
        }
        catch (System.Exception)
        {
        }
        return null;
    }

    public static string ToLower(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }

        const uint LCMAP_LOWERCASE = 0x00000100;

        // The input is never empty here, so an empty or null result can only mean the native
        // mapping failed.
        string normalized = LCMapSafe(str, string.Empty, LCMAP_LOWERCASE);
        // Fallback
        if (string.IsNullOrEmpty(normalized))
        {
            normalized = str.ToLowerInvariant();
        }

        return normalized;
    }

    public static string ToUpper(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }

        const uint LCMAP_UPPERCASE = 0x00000200;

        string normalized = LCMapSafe(str, string.Empty, LCMAP_UPPERCASE);
        // Fallback
        if (string.IsNullOrEmpty(normalized))
        {
            normalized = str.ToUpperInvariant();
        }

        return normalized;
    }

    /// <summary>
    /// Case-insensitive hash of a path or name for the snapshot's hash columns (64-bit FNV-1a of the
    /// lower-cased text); null hashes to null.
    /// </summary>
    public static string GetHash(string str)
    {
        if (str == null)
            return null;

        // Starts from the FNV offset basis. Each UTF-16 char is XORed in and then multiplied by
        // the FNV prime, keeping the low 64 bits.
        ulong hash = 14695981039346656037UL;
        // Lower-casing first makes upper- and lower-case spellings of the same text hash alike.
        foreach (char c in ToLower(str))
        {
            hash = (hash ^ c) * 1099511628211UL;
        }

        // Pads to exactly 16 lowercase hex digits; for example, a hash of 255 becomes
        // 00000000000000ff.
        return hash.ToString("x16");
    }
}
