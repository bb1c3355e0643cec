// The obfuscator's string decoder of Ellavan.Common.Sit.CpuThrottling (ResourceLoader), moved here
// whole out of _Obf_.cs. Not built (csproj Compile Remove): its encrypted resource and the helper
// halves it calls (AssemblyKeyGenerator, Sequences, ICursor, ResourceFlags) are not in the tree, and no
// string is decoded. ResourceLoader.Standin.cs is built in its place (returns the key's number).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Ellavan.Common.Sit.Cancellation;

static internal partial class ResourceLoader
{
    /// <summary>
    /// Members of this class are shared by all callers; the reading steps in GetString run under a
    /// lock on Strings.
    /// </summary>
    static byte[] publicKeyToken;
    static byte[] fixedKey;
    static int mode;
    static int entropy;
    static ConcurrentDictionary<int, string> Strings;
    static int sessionKey;
    static ResourceFlags flags;
    static short keyLength;
    static ResourceReader reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceLoader()
    {
        int seed = -1087013405;
        int offset = -1920418311 + seed;
        Strings = new ConcurrentDictionary<int, string>();
        entropy += -~~-(-~~-~-~(1380639110 - seed + offset));
        flags |= ResourceFlags.Enabled;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        if (Strings.TryGetValue(id, out value)) return value;
        return GetString(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static string GetString(int id, bool cache)
    {
        StringBuilder builder;
        int seed = -490867133;
        int offset = 2037807838 ^ seed, part, key;
        string result = null;
        int length, expected, state, marker, masked;
        byte[] header, data, token;
        // The reader and key fields are set up once, on the first uncached lookup, and then reused
        // until the cache fills.
        lock (Strings)
        {
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                mode = mode | 1191902248 - seed + offset;
                builder = new StringBuilder();
                part = seed ^ 1500666586 ^ offset;
                builder.Append((char)part).Append((char)(part >> 16));
                part = -1634884889 - seed - offset;
                builder.Append((char)part).Append((char)(part >> 16));
                part = seed + -1585406686 + offset;
                builder.Append((char)(part >> 16)).Append((char)part);
                part = -1635081510 - seed ^ offset;
                builder.Append((char)part).Append((char)(part >> 16));
                part = seed + -652691875 - offset;
                builder.Append((char)(part >> 16)).Append((char)part);
                part = -1635212579 - seed ^ offset;
                builder.Append((char)part).Append((char)(part >> 16));
                part = -1190283683 + seed - offset;
                builder.Append((char)part);
                Stream stream = assembly.GetManifestResourceStream(builder.ToString());
                reader = new ResourceReader(stream);
                short fixedLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-(-~~(1190268355 - seed ^ offset))));
                if (fixedLength != 0) fixedKey = reader.ReadBytes(fixedLength);
                else keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~~-~-~(seed + -2122961220 + offset))));
                publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
                key = entropy; entropy = 0; key ^= -1637908118 - seed ^ offset;
                key ^= (int)(uint)AssemblyKeyGenerator.ComputeAssemblyKey(); key ^= -1798882853 + seed + offset; key ^= (seed ^ 1451000314) - offset;

                int checksum = 112843492 - seed ^ offset ^ key;
                int step = -1190291761 + seed - offset;
                ICursor<int> cursor = ((IValueSequence<int>)new Sequences.ChecksumSequence(1190291878 - seed ^ offset) { InitialSeed = checksum }).GetEnumerator();
                try
                {
                    while (cursor.MoveNext())
                    {
                        int value = cursor.GetCurrent();
                        checksum ^= value - step;
                        step -= 3 + checksum >> 8;
                    }
                }
                finally
                {
                    if (cursor != null) cursor.Close();
                }
                int scrambled = checksum * ((2037798665 ^ seed) - offset) % (1218033555 - seed + offset);
                key ^= -~~-(-~-~~(554522543 + seed ^ offset));
                key = scrambled + key; sessionKey = key; mode = mode & 1458727192 - seed + offset ^ (2037797218 ^ seed) - offset;
                if ((((int)flags) & -~~-~-~-~(seed + -2122941171 + offset)) == 0) mode = 2122915178 - seed ^ offset;
            }
            else key = sessionKey;
            // In this mode every lookup returns the same fixed three-character string and never
            // touches the stream.
            if (mode == (2037501460 ^ seed) - offset) { return result = new string(new char[3] { (char)(1190291966 - seed + offset), '0', (char)(seed + -1190291838 ^ offset) }); }
            int position = id ^ -1019002349 - seed + offset ^ key; position ^= (803865531 ^ seed) - offset; reader.GetStream().Position = position;
            if (fixedKey != null) header = fixedKey;
            else
            {
                short headerLength = keyLength == -1 ? (short)(reader.ReadInt16() ^ (seed + -1190263098 ^ offset) ^ position) : keyLength;
                if (headerLength == 0) header = null;
                else
                {
                    header = reader.ReadBytes(headerLength);
                    for (var i = 0; i != header.Length; i++) header[i] ^= (byte)(sessionKey >> ((3 & i) << 3));
                }
            }
            length = reader.ReadInt32() ^ position ^ ~-(-~~-~-~((335493180 ^ seed) + offset)) ^ key;
            // A redirect entry carries four bytes naming another id, and the lookup continues with
            // that id, using the cache first.
            if (length == 2122941150 - seed - offset)
            {
                var redirect = reader.ReadBytes(4);
                id = -194502143 + seed + offset ^ key;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                if (Strings.TryGetValue(id, out result)) return result;
                return GetString(id, cache);
            }
            expected = 2124548966 - seed - offset; state = mode; marker = state - 12; masked = length; length &= -1317634785 + seed ^ offset; data = reader.ReadBytes(length); token = publicKeyToken;
        }
        // Flag bits in the masked length choose single-byte text, compressed data, or a value that
        // is not cached.
        bool ascii = (masked & (1183417632 ^ seed) + offset) != 0, compressed = (masked & -24542496 - seed - offset) != 0, transient = (masked & (1720288544 ^ seed) + offset) != 0;
        var encrypted = data;
        var keyBytes = header;

        var salt = keyBytes[1];
        var count = encrypted.Length;
        byte previous = (byte)(count + 11 ^ salt + 7);
        uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
        int index = 0; UInt16 noise = 0;

        // A new 16-bit noise value is drawn every second byte, and each byte of it masks one data
        // byte, low byte first.
        while (index < count)
        {
            if ((index & 1) == 0)
            {
                generator = generator * (uint)(seed + -1190077865 - offset) + (uint)(2035344413 ^ seed ^ offset);
                noise = (UInt16)(generator >> 16);
            }
            var mask = (byte)noise;
            noise >>= 8;
            var current = encrypted[index];

            encrypted[index] = (byte)(salt ^ current ^ previous + 3 ^ mask);
            index = index + 1;
            previous = current;
        }
        data = encrypted;

        if ((token != null) != (expected != state))
        {
            for (int i = 0; i < length; i = 1 + i)
            {
                byte tokenByte = token[i & 7];
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }

        byte[] plain;
        int plainLength;
        // Compressed data starts with a four-byte output length, and the compressed bytes begin at
        // offset 4.
        if (!compressed)
        {
            plain = data;
            plainLength = length;
        }
        else
        {
            plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[plainLength];
            Decompress(data, 4, plain);
        }

        // Single-byte text widens each byte to one char; anything else is read as UTF-16.
        if (ascii && marker == expected - 12)
        {
            var chars = new char[plainLength];

            for (var i = 0; i < plainLength; i++)
                chars[i] = (char)plain[i];
            result = new string(chars);
        }
        else result = Encoding.Unicode.GetString(plain, 0, plain.Length);
        marker += -2122941025 + seed + offset + (3 & marker) << 5;

        if (marker != expected - 12 + ((2037807777 ^ seed ^ offset) + (expected - 12 & 3) << 5))
        {
            int fallback = id + length ^ seed + -1189355310 - offset ^ marker & (2122940371 - seed ^ offset);
            builder = new StringBuilder();
            part = -2122941064 + seed + offset;
            builder.Append((char)(byte)part);
            result = fallback.ToString(builder.ToString());
        }
        // Values marked transient, or read with caching off, are returned without being stored.
        if (!transient & cache)
        {
            result = string.Intern(result);
            Strings[id] = result;

            // After 15 cached entries the stream and keys are dropped, so later uncached ids
            // reopen the stream on their next lookup.
            if (Strings.Count == 15)
                lock (Strings)
                {
                    reader.Release();
                    reader = null;
                    fixedKey = null;
                    publicKeyToken = null;
                }
        }
        return result;
    }
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try { return assembly.GetName(); } catch { return new AssemblyName(assembly.FullName); }
    }

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        var pubToken = name.GetPublicKeyToken();
        if (pubToken != null)
            if (pubToken.Length == 0)
                pubToken = null;
        return pubToken;

    }

    /// <summary>
    /// Each flag byte governs the next eight items; a set bit means a two-byte back reference, and
    /// a clear bit means one literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int sourceOffset, byte[] target)
    {
        int written = 0;
        int copyFrom;
        int flagBits = 0;
        int flagMask = 128;
        int targetLength = target.Length;
        while (written < targetLength)
        {
            // Shifting flagMask to 256 means eight items have been used, so the next source byte
            // is loaded as new flags.
            if ((flagMask = flagMask << 1) == 256)
            {
                flagMask = 1;
                flagBits = source[sourceOffset++];
            }

            if ((flagBits & flagMask) != 0)
            {
                // The top 6 bits plus 3 give the copy length (3 to 66), and the low 10 bits give
                // the distance back (0 to 1023).
                int copyCount = (source[sourceOffset] >> 2) + 3;
                int distance = (source[sourceOffset] << 8 | source[sourceOffset + 1]) & 0x3FF;
                sourceOffset += 2;
                copyFrom = written - distance;
                // A reference before the start of the output stops decoding and leaves the rest of
                // target zeroed.
                if (copyFrom < 0)
                    return;
                // The copy may overlap the bytes it is writing, which repeats a short run; it
                // stops at the end of target.
                while ((copyCount = copyCount - 1) >= 0 && written < targetLength)
                    target[written++] = target[copyFrom++];
            }
            else target[written++] = source[sourceOffset++];
        }
    }

    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream; buffer = new byte[4];
        }
        public Stream GetStream() => stream;
        /// <summary>
        /// Values are read little-endian, low byte first.
        /// </summary>
        public short ReadInt16()
        {
            Fill(2); return (short)(buffer[0] | (buffer[1] << 8));
        }
        public int ReadInt32()
        {
            Fill(4); return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }

        private static void ThrowEndOfStream() => throw new EndOfStreamException();
        /// <summary>
        /// Reads exactly count bytes or throws EndOfStreamException, because partial reads are
        /// looped until filled.
        /// </summary>
        private void Fill(int count)
        {
            int filled = 0; int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1) ThrowEndOfStream();
                buffer[0] = (byte)read;
            }
            else
            {
                do
                {
                    read = stream.Read(buffer, filled, count - filled);
                    if (read == 0) ThrowEndOfStream();
                    filled += read;
                }
                while (filled < count);
            }
        }

        public void Release()
        {
            var current = stream;
            stream = null; if (current != null) current.Close();
            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, this returns a shorter array at end of stream instead of throwing.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException();
            var result = new byte[count]; int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0) break;
                total += read; count -= read;
            }
            while (count > 0);
            if (total != result.Length)
            {
                var trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
}
