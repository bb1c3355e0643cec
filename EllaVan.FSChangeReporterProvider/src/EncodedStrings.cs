/*
 * Decodes string constants on demand from an embedded resource. Each integer id maps to a byte
 * offset in that stream, where an entry header gives the key, the length and the flags. The
 * payload is decrypted by PayloadCipher, optionally masked with the assembly's public key token
 * and optionally decompressed, then turned into text. Results are interned and cached by id under
 * one lock, which also serializes use of the shared reader and key fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class EncodedStrings
{
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static int state;
    private static byte[] publicKeyToken;
    /// <summary>
    /// The capacity matches the 240-entry count at which DecodeString closes the reader.
    /// </summary>
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(240);

    /// <summary>
    /// Fills output from an LZ-style stream. A flag byte is read before every eight items and its
    /// bits are used lowest first. A clear bit copies one literal byte. A set bit reads two bytes
    /// giving a copy length of (first &gt;&gt; 2) + 3 and a 10-bit back distance: bytes 0x0C 0x05
    /// give length 6 and distance 5, so the copy overlaps and repeats the last five bytes. Returns
    /// -1 if a distance points before the start of output, otherwise 0.
    /// </summary>
    private static int Decompress(byte[] source, int offset, byte[] output)
    {
        int num = 0;
        int num2 = 0;
        int num3 = 0x80;
        int length = output.Length;
        while (num < length)
        {
            if ((num3 = num3 << 1) == 0x100)
            {
                num3 = 1;
                num2 = source[offset++];
            }
            if ((num2 & num3) != 0)
            {
                int num5 = (source[offset] >> 2) + 3;
                int num6 = ((source[offset] << 8) | source[offset + 1]) & 0x3ff;
                offset += 2;
                int num7 = num - num6;
                if (num7 < 0)
                {
                    return -1;
                }
                while ((--num5 >= 0) && (num < length))
                {
                    output[num++] = output[num7++];
                }
            }
            else
            {
                output[num++] = source[offset++];
            }
        }
        return 0;
    }

    /// <summary>
    /// NoInlining keeps this method in its own stack frame, so the StackTrace below, which skips
    /// one frame, starts at the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeString(int id)
    {
        lock (cache)
        {
            while (true)
            {
                string str;
                if (cache.TryGetValue(id, out str))
                {
                    return str;
                }
                if (reader == null)
                {
                    Assembly current = Assembly.GetExecutingAssembly();
                    state = 1610370;
                    Stream manifestResourceStream = current.GetManifestResourceStream("\u2001\u2007\u2005\u2009\u2007\u2001\u200A\u2008\u2001\u200A\u2007\u2001");
                    int framesToSkip = 1;
                    // The caller's frame and its declaring type are folded into state by a fixed
                    // series of XORs; state is compared with constants later, so changing any step
                    // here changes which decode branches run.
                    StackTrace trace = new StackTrace(framesToSkip, false);
                    state ^= 6470 | framesToSkip;
                    framesToSkip--;
                    StackFrame frame = trace.GetFrame(framesToSkip);
                    MethodBase method = (frame == null) ? null : frame.GetMethod();
                    state ^= framesToSkip + 128;
                    Type declaringType = (method == null) ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        state ^= 219315;
                    }
                    bool flag = declaringType == typeof(RuntimeMethodHandle);
                    state ^= 160;
                    if (!flag)
                    {
                        flag = declaringType == null;
                        if (flag)
                        {
                            state ^= 219283;
                        }
                    }
                    if (flag == (trace != null))
                    {
                        state ^= 32;
                    }
                    state ^= 6502 | (framesToSkip + 1);
                    reader = new BinaryReader(manifestResourceStream);
                    // The first header word, after the XOR, picks the key mode: nonzero is the
                    // length of one key shared by all entries, and zero means the next word is a
                    // per-entry key length, where -1 means each entry stores its own length.
                    short count = (short) (reader.ReadInt16() ^ 5880);
                    if (count == 0)
                    {
                        keyLength = (short) (reader.ReadInt16() ^ 27606);
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(count);
                    }
                    AssemblyName aname;
                    // If GetName throws, the full name is parsed instead; an empty token is
                    // treated the same as no token.
                    try
                    {
                        aname = current.GetName();
                    }
                    catch
                    {
                        aname = new AssemblyName(current.FullName);
                    }
                    publicKeyToken = aname.GetPublicKeyToken();
                    if ((publicKeyToken != null) && (publicKeyToken.Length == 0))
                    {
                        publicKeyToken = null;
                    }
                    state = (state & 268435314) ^ 6788;
                }
                // The id XORed with a fixed value is the entry's byte offset in the stream.
                int key = id ^ -606314016;
                reader.BaseStream.Position = key;
                byte[] entryKey;
                if (sharedKey != null)
                {
                    entryKey = sharedKey;
                }
                else
                {
                    short entryKeyLength = (keyLength == -1) ? ((short) (reader.ReadInt16() ^ 21907 ^ key)) : keyLength;
                    if (entryKeyLength == 0)
                    {
                        entryKey = null;
                    }
                    else
                    {
                        entryKey = reader.ReadBytes(entryKeyLength);
                    }
                }
                // A length of -2 marks a redirect: the next four bytes give another id and the
                // loop restarts with it, so the string is cached under the target id, not under
                // the requested one.
                int length = reader.ReadInt32() ^ key ^ -1593581775;
                if (length == -2)
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = ((redirect[2] | (redirect[3] << 0x10)) | (redirect[0] << 8) | (redirect[1] << 0x18)) ^ 1593581775;
                    continue;
                }
                // The top bit flags single-byte characters, the next bit flags compression, and
                // the low 30 bits are the stored payload length.
                bool isAscii = (length & int.MinValue) != 0;
                bool isCompressed = (length & 0x40000000) != 0;
                length &= 0x3fffffff;
                byte[] payload = PayloadCipher.Decrypt(entryKey, reader.ReadBytes(length));
                if ((publicKeyToken != null) != (state != 1607814))
                {
                    // Each byte is XORed with a token byte, cycling over eight, rotated left by 3,
                    // so 0x81 becomes 0x0C.
                    for (int index = 0; index < length; index++)
                    {
                        byte num10 = publicKeyToken[index & 7];
                        num10 = (byte) ((num10 << 3) | (num10 >> 5));
                        payload[index] = (byte) (payload[index] ^ num10);
                    }
                }
                int check = state - 12;
                byte[] output;
                int outputLength;
                if (!isCompressed)
                {
                    output = payload;
                    outputLength = length;
                }
                else
                {
                    // A compressed payload starts with the output length, with its most
                    // significant byte at index 1, then 0, 3 and 2; decompression begins after
                    // those four bytes.
                    outputLength = (payload[2] | (payload[0] << 0x10)) | (payload[3] << 8) | (payload[1] << 0x18);
                    output = new byte[outputLength];
                    Decompress(payload, 4, output);
                }
                if (isAscii && (check == 1607802))
                {
                    char[] chArray = new char[outputLength];
                    for (int index = 0; index < outputLength; index++)
                    {
                        chArray[index] = (char) output[index];
                    }
                    str = new string(chArray);
                }
                else
                {
                    // Non-ASCII entries are read as UTF-16 little-endian.
                    str = Encoding.Unicode.GetString(output, 0, output.Length);
                }
                check += (127 + (check & 3)) << 5;
                // If check misses the expected value, the text is replaced by a hex number built
                // from id and length.
                if (check != 1611930)
                {
                    str = ((id + length) ^ 936568 ^ (check & 1293)).ToString("X");
                }
                str = string.Intern(str);
                cache.Add(id, str);
                // At 240 cached strings the reader and keys are released; a later miss reopens the
                // resource and rereads its header.
                if (cache.Count == 240)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
                return str;
            }
        }
    }
}
