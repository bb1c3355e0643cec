/*
 * Returns strings by integer id by decoding them from a manifest resource of the executing
 * assembly, and caches the results. GetString(int) checks the cache first. On a miss, the
 * two-argument overload opens the resource if needed, derives a stream key, seeks to an offset
 * computed from the id and reads an encoded entry. It then undoes the entry's byte transforms,
 * optional Lzf compression and character encoding. The reader, key material and cache are static
 * and shared, and locking the cache guards all reader access.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStrings
{
    /// <summary>
    /// Public key token of the executing assembly, or null when it has none; under a mode condition
    /// it is XORed into decoded bytes.
    /// </summary>
    private static byte[] publicKeyToken;
    /// <summary>
    /// Key bytes read once from the resource header; when present, every entry uses them instead of
    /// reading its own key.
    /// </summary>
    private static byte[] sharedKey;
    private static int mode;
    /// <summary>
    /// Set by the static constructor, folded into the stream key during the first setup and then
    /// reset to zero.
    /// </summary>
    private static int seed;
    /// <summary>
    /// Decoded strings by id; the same object is the lock for every reader access.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// Derived during setup and reused on later calls both to compute entry offsets and to unmask
    /// per-entry key bytes.
    /// </summary>
    private static int streamKey;
    private static ConfigFlags flags;
    /// <summary>
    /// Fixed per-entry key length from the header, used only when no shared key exists; -1 means
    /// each entry stores its own length.
    /// </summary>
    private static short keyLength;
    /// <summary>
    /// Null until first use and again after the cache fills; a null reader triggers the setup
    /// branch.
    /// </summary>
    private static ResourceStreamReader reader;

    /// <summary>
    /// Runs before any lookup: it creates the cache and sets seed and the Latin-1 flag, which the
    /// first setup then consumes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        var baseValue = 1280009929;
        var mask = -1375918057 ^ baseValue;
        cache = new ConcurrentDictionary<int, string>();
        seed += -~-~~-(-~-~~(1677037620 + baseValue ^ mask));
        flags |= ConfigFlags.IS_LATIN1;
    }

    /// <summary>
    /// A cache hit returns without locking. Two threads that miss the same id may both decode it,
    /// and the later cache assignment simply overwrites the earlier one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        if (cache.TryGetValue(id, out var str))
            return str;
        return GetString(id, true);
    }

    /// <summary>
    /// Works in two phases. Under the lock it positions the stream and reads the key and payload
    /// for the id, following redirects. Outside the lock it decodes those bytes into the result.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetString(int id, bool cacheable)
    {
        StringBuilder builder = null;
        Assembly assembly = null;
        int num = -86823884;
        int mask = -1927713888 - num;
        string result = null;
        int num2;
        int num3 = 0;
        int num7 = 0;
        int num11;
        int num13 = 0;
        int num14 = 0;
        int num15 = 0;
        int num16 = 0;
        byte[] array = null;
        byte[] array2 = null;
        byte[] array3 = null;
        bool redirected;
        // Repeats only while an entry redirects to another id, and each redirect returns early if
        // the new id is already cached.
        do
        {
            redirected = false;
            lock (cache)
            {
                // Setup runs on the first call, or after the stream was closed. It locates the
                // resource, reads the header and derives streamKey.
                if (reader == null)
                {
                    var executingAssembly = Assembly.GetExecutingAssembly();
                    assembly = executingAssembly;
                    var callingAssembly = Assembly.GetCallingAssembly();
                    mode = mode | (num ^ 1754136026) - mask;
                    // Builds the resource name from computed ints, with each int supplying its low
                    // and high 16 bits as two characters in the order each step appends them.
                    builder = new StringBuilder();
                    num2 = (num + -1217400016 ^ mask);
                    builder.Append((char)num2);
                    builder.Append((char)(num2 >> 16));
                    num2 = -2003694385 - num + mask;
                    builder.Append((char)num2);
                    builder.Append((char)(num2 >> 16));
                    num2 = num ^ 1217475416 ^ mask;
                    builder.Append((char)(num2 >> 16));
                    builder.Append((char)num2);
                    num2 = -1830177686 + num + mask;
                    builder.Append((char)num2);
                    builder.Append((char)(num2 >> 16));
                    num2 = -1391244388 - num ^ mask;
                    builder.Append((char)(num2 >> 16));
                    builder.Append((char)num2);
                    num2 = num + -1829718943 + mask;
                    builder.Append((char)num2);
                    builder.Append((char)(num2 >> 16));
                    Stream manifestResourceStream = assembly.GetManifestResourceStream(builder.ToString());
                    reader = new ResourceStreamReader(manifestResourceStream);
                    // A nonzero header value is the length of one shared key that follows. Zero
                    // means the next field holds the per-entry key length instead.
                    short num4 = (short)(reader.ReadInt16() ^ (short)(-~~-(-~~-(-~~(1754066982 - num ^ mask)))));
                    if (num4 != 0)
                    {
                        sharedKey = reader.ReadBytes(num4);
                    }
                    else
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~-~((-1754598399 ^ num) + mask)));
                    }
                    AssemblyName assemblyName = GetAssemblyName(assembly);
                    publicKeyToken = GetAssemblyToken(assemblyName);
                    // The key starts from seed and is mixed with constants and the low 32 bits of
                    // AssemblyKeyGuard.DeriveKey. Seed is cleared right after use, so it
                    // contributes only once.
                    num7 = seed;
                    num7 ^= -1383894182 - num - mask;
                    seed = 0;
                    long num5 = AssemblyKeyGuard.DeriveKey();
                    num7 ^= (int)(uint)num5;
                    num7 ^= num ^ 2076553187 ^ mask;
                    num7 ^= -2122131484 - num + mask;
                    int num8 = 1336114036 + num - mask ^ num7;
                    int num9 = -1927713971 - num ^ mask;
                    // Folds each value from the enumerator into num8, whose scaled remainder is
                    // added to the key. The finally block calls Refresh even if enumeration
                    // throws.
                    IEnumerableSource<int> source = new EnumerableHelpers.ChecksumEnumerator(num ^ -1754600282 | mask) { count = num8 };
                    IIterator<int> iterator = source.GetEnumerator();
                    try
                    {
                        while (iterator.MoveNext())
                        {
                            int item = iterator.GetValue();
                            num8 ^= item - num9;
                            num9 -= 3 + num8 >> 8;
                        }
                    }
                    finally
                    {
                        if (iterator != null)
                        {
                            iterator.Refresh();
                        }
                    }
                    num7 ^= -~-~~-(-~~(num + 389275911 ^ mask));
                    int num10 = num8 * (-1927718923 - num ^ mask) % ((num ^ -1783487819) + mask);
                    num7 += num10;
                    mode = mode & 2022501434 - num + mask ^ (num ^ 1754625476) - mask;
                    streamKey = num7;
                    // A fixed mode value replaces the computed one if the Latin-1 flag is cleared;
                    // the static constructor sets that flag.
                    if ((flags & ConfigFlags.IS_LATIN1) == 0)
                        mode = -1754044254 + num ^ mask;
                }
                else
                {
                    num7 = streamKey;
                }
                // One mode value short-circuits to a fixed three-character result built from
                // constants, without reading any entry.
                if (mode == -1927669926 - num - mask)
                {
                    builder = new StringBuilder();
                    builder.Append((char)(num + -1754066176 ^ mask));
                    builder.Append('0');
                    builder.Append((char)(1754066208 - num + mask));
                    return builder.ToString();
                }
                // The entry offset is the id mixed with the stream key and constants, so a
                // different key sends the same id to a different position.
                num11 = id ^ (num ^ 312262029 ^ mask) ^ num7;
                num11 ^= -1096428293 - num - mask;
                reader.GetStream().Position = num11;
                short num12;
                // When there is no shared key, the entry supplies a length, either fixed or read
                // per entry, then that many key bytes. Each key byte is XORed with one byte of
                // streamKey in little-endian order, cycling every four bytes; for example, index 5
                // uses bits 8 to 15.
                if (sharedKey != null)
                {
                    array2 = sharedKey;
                }
                else
                {
                    if (keyLength == -1)
                        num12 = (short)(reader.ReadInt16() ^ (num + 1927703845 ^ mask) ^ num11);
                    else
                        num12 = keyLength;
                    if (num12 != 0)
                    {
                        array2 = reader.ReadBytes(num12);
                        for (num2 = 0; num2 != array2.Length; num2++)
                        {
                            array2[num2] ^= (byte)(streamKey >> ((num2 & 3) << 3));
                        }
                    }
                    else
                    {
                        array2 = null;
                    }
                }
                // After unmasking with the offset and key, this int either marks a redirect or
                // packs the payload length, recovered by masking, together with the flag bits
                // tested after the loop.
                num3 = reader.ReadInt32() ^ num11 ^ ~-(-~~-(-~~-~(-368683830 - num + mask))) ^ num7;
                if (num3 == (num ^ -1754600282 | mask))
                {
                    // The four redirect bytes form an int from bytes 2, 0, 3 and 1, low to high;
                    // for example, 01 02 03 04 gives 0x02040103. XORing that int with the negated
                    // key-derived value yields the next id to look up.
                    byte[] redirect = reader.ReadBytes(4);
                    id = 368683828 + num - mask ^ num7;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    redirected = true;
                }
                else
                {
                    // Copies mode-derived values into locals so the decode phase can run after the
                    // lock is released.
                    num13 = 1755673934 - num + mask;
                    num14 = mode;
                    num15 = num3;
                    num16 = num14 - 12;
                    num3 &= num + -1561947041 ^ mask;
                    array = reader.ReadBytes(num3);
                    array3 = publicKeyToken;
                }
            }
            if (redirected && cache.TryGetValue(id, out result))
            {
                return result;
            }
        }
        while (redirected);

        // Three header bits select the behavior: one picks single-byte characters, one marks
        // Lzf-compressed data, and one keeps the result out of the cache.
        bool flag = (num15 & -1467159352 - num + mask) != 0;
        bool flag2 = (num15 & (num + 393417528 ^ mask)) != 0;
        bool flag3 = (num15 & -2004030264 - num + mask) != 0;
        byte[] array4 = array2;
        byte[] array5 = array;
        byte first = array4[1];
        int length = array5.Length;
        // Each payload byte is XORed with key byte 1, the previous encoded byte plus 3, and a byte
        // from a 32-bit linear congruential generator. The generator is seeded from key bytes 0
        // and 2 and the length, so the key needs at least three bytes. The generator advances
        // every second byte, and its high 16 bits supply two bytes, low byte first.
        byte b2 = (byte)(length + 11 ^ first + 7);
        uint num17 = (array4[0] | (uint)array4[2] << 8) + ((uint)b2 << 3);
        ushort num18 = 0;
        for (int num19 = 0; num19 < length; num19++)
        {
            if ((num19 & 1) == 0)
            {
                num17 = num17 * (uint)(num + -1753852107 - mask) + (uint)((-1758235805 ^ num) + mask);
                num18 = (ushort)(num17 >> 16);
            }
            byte b3 = (byte)num18;
            num18 = (ushort)(num18 >> 8);
            byte b4 = array5[num19];
            array5[num19] = (byte)(first ^ b4 ^ b2 + 3 ^ b3);
            b2 = b4;
        }
        // When the token's presence matches whether mode equals num13, byte i is XORed with token
        // byte i mod 8 rotated left by three; for example, 0x81 becomes 0x0C.
        if ((array3 != null) == (num14 == num13))
        {
            for (int i = 0; i < num3; i++)
            {
                byte b5 = array3[7 & i];
                b5 = (byte)(b5 << 3 | b5 >> 5);
                array5[i] ^= b5;
            }
        }
        int outputLength;
        byte[] output;
        if (!flag2)
        {
            outputLength = num3;
            output = array5;
        }
        else
        {
            // Compressed payloads begin with a four-byte output length built from bytes 2, 3, 0
            // and 1, low to high, and the Lzf data starts at offset 4.
            outputLength = array5[2] | array5[0] << 16 | array5[3] << 8 | array5[1] << 24;
            output = new byte[outputLength];
            Lzf(array5, 4, output);
        }
        // The single-byte path widens each byte to a char, so only code points 0 to 255 can
        // appear. The other path decodes the bytes as UTF-16LE.
        if (flag && num16 == num13 - 12)
        {
            char[] array6 = new char[outputLength];
            for (int j = 0; j < outputLength; j++)
            {
                array6[j] = (char)output[j];
            }
            result = new string(array6);
        }
        else
        {
            result = Encoding.Unicode.GetString(output, 0, output.Length);
        }
        // num16 is advanced and compared with the same expression derived from num13. On a
        // mismatch, the result becomes a number formatted with a one-character format string.
        num16 += -1754065993 + num - mask + (3 & num16) << 5;
        if (num16 != num13 - 12 + ((num ^ 1754600231 ^ mask) + (num13 - 12 & 3) << 5))
        {
            int num20 = num3 + id ^ -1753129552 + num - mask ^ num16 & (-1927715179 - num ^ mask);
            builder = new StringBuilder();
            num2 = (1754600432 ^ num) - mask;
            builder.Append((char)(byte)num2);
            result = num20.ToString(builder.ToString());
        }
        // Results are interned and cached unless the entry's flag forbids caching or the caller
        // passed cacheable as false.
        if (!flag3 && cacheable)
        {
            result = string.Intern(result);
            cache[id] = result;
            // When the cache reaches exactly 39 entries, the stream is closed and the key material
            // dropped. A later miss finds reader null and runs setup again.
            if (cache.Count == 39)
            {
                lock (cache)
                {
                    reader.CloseStream();
                    reader = null;
                    sharedKey = null;
                    publicKeyToken = null;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// GetName can throw for some assemblies; the catch rebuilds the name by parsing FullName.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// An empty token, as an unsigned assembly returns, becomes null, so later steps only need to
    /// test for null.
    /// </summary>
    private static byte[] GetAssemblyToken(AssemblyName assemblyName)
    {
        byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
        if (publicKeyToken != null && publicKeyToken.Length == 0)
        {
            publicKeyToken = null;
        }
        return publicKeyToken;
    }

    /// <summary>
    /// Expands LZF-style data. Each control byte gives eight flags, read low bit first. A clear
    /// flag copies one literal byte. A set flag reads two bytes: the first byte's top six bits plus
    /// 3 give the length, and the low ten bits of both bytes give the distance back. The copy may
    /// overlap its own output; for example, 0x0C 0x05 copies 6 bytes starting 5 back. Expansion
    /// stops when the output is full or a distance reaches before its start.
    /// </summary>
    private static void Lzf(byte[] input, int iLen, byte[] output)
    {
        int num = 0;
        int num3;
        int num2 = 0;
        num3 = 128;
        int oLen = output.Length;
        while (num < oLen)
        {
            if ((num3 <<= 1) == 256)
            {
                num3 = 1;
                num2 = input[iLen++];
            }
            if ((num2 & num3) != 0)
            {
                int num4 = (input[iLen] >> 2) + 3;
                int num5 = (input[iLen] << 8 | input[iLen + 1]) & 1023;
                iLen += 2;
                var num6 = num - num5;
                if (num6 < 0)
                {
                    return;
                }
                while ((num4 = num4 - 1) >= 0 && num < oLen)
                {
                    output[num++] = output[num6++];
                }
                continue;
            }
            output[num++] = input[iLen++];
        }
    }

    /// <summary>
    /// Reads little-endian values from the resource stream through a four-byte scratch buffer.
    /// Short reads throw EndOfStreamException, except in ReadBytes, which returns fewer bytes.
    /// </summary>
    private sealed class ResourceStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceStreamReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            FillBuffer(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            FillBuffer(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// A count of 1 uses ReadByte. Larger counts loop, because Stream.Read may return fewer
        /// bytes than requested.
        /// </summary>
        private void FillBuffer(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }

        /// <summary>
        /// The field is cleared before closing, so a second call does nothing; the reader cannot be
        /// used afterwards.
        /// </summary>
        public void CloseStream()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            byte[] bytes = new byte[count];
            int total = 0;
            do
            {
                // Requests the remaining count at offset total and stops early at end of stream. A
                // short result is copied into an array holding only the bytes actually read.
                int read = stream.Read(bytes, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            }
            while (count > 0);
            if (total != bytes.Length)
            {
                byte[] copy = new byte[total];
                System.Buffer.BlockCopy(bytes, 0, copy, 0, total);
                bytes = copy;
            }
            return bytes;
        }
    }
}
