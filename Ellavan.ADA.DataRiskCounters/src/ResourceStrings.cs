#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

#endregion

/// -----------------------------------------------------------------------------------------
internal static class ResourceStrings
{
    /// <summary>
    /// These fields are filled lazily by the first Decode call that finds no open reader, and are
    /// cleared again once the cache reaches its size threshold.
    /// </summary>
    private static byte[] _publicKeyToken;
    private static byte[] _sharedKey;
    private static int _state;
    private static int _seed;
    private static ConcurrentDictionary<int, string> _cache;
    private static int _key;
    private static ResourceOptions _options;
    private static short _keyLength;
    private static ResourceReader _reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        int first = -286234231;
        int second = -1794749887 ^ first;
        _cache = new ConcurrentDictionary<int, string>();
        _seed += 2 - (377413866 + first + second);
        _options |= ResourceOptions.Initialized;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    /// -----------------------------------------------------------------------------------------
    internal static string GetString(int id)
    {
        ConcurrentDictionary<int, string> cache = _cache;

        if (cache.TryGetValue(id, out var retrieved))
        {
            return retrieved;
        }
        else
        {
            return Decode(id, cache: true);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    /// -----------------------------------------------------------------------------------------
    private static string Decode(int id, bool cache)
    {
        int baseMask = 465279405;
        int mixMask = baseMask ^ -1052782236;
        string result;
        byte[] entryKey = null;
        byte[] data = null;
        byte[] token = null;
        int header = 0;
        int flags = 0;
        int state = 0;
        int expected = 0;
        int check = 0;

        // An entry can redirect to another id. The loop repeats the positioned read with the new
        // id until it reaches an entry that holds data.
        while (true)
        {
            bool redirected = false;

            // Reader position, _state and the key fields are shared, so opening, seeking and
            // reading must happen as one step under this lock.
            lock (_cache)
            {
                int key;
                // First use, or first use after the reader was closed: open the resource and
                // derive the per-process key before any entry can be located.
                if (_reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    _state |= -161975048 - baseMask - mixMask;

                    StringBuilder name = new StringBuilder();
                    int part = (baseMask ^ 1580879514) + mixMask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = baseMask + -556609763 - mixMask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = (baseMask ^ -516099738) ^ mixMask;
                    name.Append((char)(part >> 16)).Append((char)part);
                    part = 1631088869 - baseMask + mixMask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = (-516624032 ^ baseMask) ^ mixMask;
                    name.Append((char)(part >> 16)).Append((char)part);
                    part = 1631744232 - baseMask + mixMask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = (-557330655 + baseMask) ^ mixMask;
                    name.Append((char)(part >> 16)).Append((char)part);

                    Stream stream = assembly.GetManifestResourceStream(name.ToString());
                    _reader = new ResourceReader(stream);

                    short sharedKeyLength =
                        (short)(_reader.ReadInt16() ^ (short)(-(1094125903 - baseMask + mixMask) - 4));
                    // A non-zero length means one key is shared by all entries. Zero means each
                    // entry carries its own key, with a fixed length or, when _keyLength is -1, a
                    // length stored per entry.
                    if (sharedKeyLength != 0)
                    {
                        _sharedKey = _reader.ReadBytes(sharedKeyLength);
                    }
                    else
                    {
                        _keyLength = (short)(_reader.ReadInt16() ^
                                             (short)(-((-1053265090 ^ baseMask) - mixMask) - 3));
                    }

                    // An unsigned assembly yields a null token, which selects the other branch of
                    // the token mixing step further down.
                    _publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));

                    key = _seed;
                    // _seed contributes to the key only once. It is zeroed as soon as it has been
                    // folded in.
                    _seed = 0;
                    key ^= (-550324794 + baseMask) ^ mixMask;
                    long fingerprint = AssemblyFingerprint.GetFingerprint();
                    key ^= (int)(uint)fingerprint;
                    key ^= (baseMask ^ -160523223) - mixMask;
                    key ^= 582355110 + baseMask + mixMask;

                    int hash = ((2121251490 - baseMask) ^ mixMask) ^ key;
                    int step = baseMask + 163585535 + mixMask;
                    IteratorFactories.HashingIterator iterator =
                        new IteratorFactories.HashingIterator((baseMask ^ -1052782230) - mixMask);
                    iterator.Seed = hash;
                    IScanEnumerator<int> enumerator = ((IScanCollection<int>)iterator).GetEnumerator();
                    try
                    {
                        while (enumerator.IsAvailable())
                        {
                            int value = enumerator.Value();
                            hash ^= value - step;
                            step -= (hash + 3) >> 8;
                        }
                    }
                    finally
                    {
                        // Runs whether or not the hashing loop throws, so the enumerator is always
                        // reset.
                        if (enumerator != null)
                        {
                            enumerator.Initialize();
                        }
                    }

                    key ^= -(-1208600195 + baseMask + mixMask);
                    int scramble = hash * (baseMask + 163590711 + mixMask) % ((-1063740279 ^ baseMask) ^ mixMask);
                    key = scramble + key;
                    _key = key;

                    _state = (_state & ((-247475818 ^ baseMask) - mixMask)) ^ ((-1094141792 + baseMask) ^ mixMask);
                    if (((int)_options & (-((1052782216 ^ baseMask) + mixMask) - 2)) == 0)
                    {
                        _state = (-163545824 - baseMask) ^ mixMask;
                    }
                }
                else
                {
                    key = _key;
                }

                if (_state == (-1052807890 ^ baseMask) - mixMask)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)((-163585474 - baseMask) ^ mixMask);
                    fallback[1] = '0';
                    fallback[2] = (char)(baseMask + 163585506 + mixMask);
                    return new string(fallback);
                }

                // The entry's stream offset is derived from id and the key, so ids are not offsets
                // and cannot be read in sequence.
                int position = (id ^ ((352770021 ^ baseMask) - mixMask)) ^ key;
                position ^= baseMask + 994871013 + mixMask;
                _reader.GetStream().Position = position;

                if (_sharedKey != null)
                {
                    entryKey = _sharedKey;
                }
                else
                {
                    short keyLength = _keyLength == -1
                        ? (short)(_reader.ReadInt16() ^ ((-1052780385 ^ baseMask) ^ mixMask) ^ position)
                        : _keyLength;

                    if (keyLength == 0)
                    {
                        entryKey = null;
                    }
                    else
                    {
                        entryKey = _reader.ReadBytes(keyLength);
                        // Per-entry key bytes are unmasked with the four bytes of _key in
                        // little-endian order, repeating: index 0 uses bits 0-7, index 1 bits
                        // 8-15, and index 4 uses bits 0-7 again.
                        for (int i = 0; i != entryKey.Length; i++)
                        {
                            entryKey[i] ^= (byte)(_key >> ((i & 3) << 3));
                        }
                    }
                }

                header = _reader.ReadInt32() ^ position ^ (735267850 + baseMask - mixMask) ^ key;
                // Redirect record: the next four bytes hold the target id, assembled in byte order
                // 2, 0, 3, 1 and then unmasked.
                if (header == baseMask + -1094144230 - mixMask)
                {
                    byte[] target = _reader.ReadBytes(4);
                    int mask = ((-750096940 - baseMask) ^ mixMask) ^ key;
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -mask;
                    redirected = true;
                }
                else
                {
                    state = _state;
                    expected = baseMask + -1092536414 - mixMask;
                    check = state - 12;
                    flags = header;
                    // Only the masked bits of the header give the payload length. The full value
                    // is kept in flags for the bit tests below.
                    header &= (-248033053 - baseMask) ^ mixMask;
                    data = _reader.ReadBytes(header);
                    token = _publicKeyToken;
                }
            }

            if (!redirected)
            {
                break;
            }

            // After a redirect the target may already be cached, which avoids a second read.
            if (_cache.TryGetValue(id, out result))
            {
                return result;
            }
        }

        bool isAscii = (flags & ((2126524058 ^ baseMask) + mixMask)) != 0;
        bool isCompressed = (flags & (1053339420 + baseMask - mixMask)) != 0;
        bool skipCache = (flags & ((baseMask ^ 1589653146) + mixMask)) != 0;

        // Needs a non-null entry key of at least three bytes. Bytes 0 and 2 seed the generator,
        // and byte 1 is mixed into every output byte.
        byte seedByte = entryKey[1];
        int length = data.Length;
        byte previous = (byte)((11 + length) ^ (7 + seedByte));
        uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        // The generator advances only on even indexes. Its upper 16 bits then supply the masks for
        // that byte and the next one, low byte first.
        for (int i = 0; i < length; i++)
        {
            if ((1 & i) == 0)
            {
                generator = generator * (uint)((-163404575 - baseMask) ^ mixMask) +
                            (uint)((1041878103 ^ baseMask) + mixMask);
                bits = (ushort)(generator >> 16);
            }

            byte low = (byte)bits;
            bits >>= 8;
            byte current = data[i];
            data[i] = (byte)(current ^ seedByte ^ (previous + 3) ^ low);
            // The chaining value is the encrypted input byte, not the decoded one, so each output
            // byte depends on the raw byte before it.
            previous = current;
        }

        // The token mask cycles through the eight token bytes, each rotated left by 3 bits. For
        // example, 0x81 becomes 0x0C.
        if ((token != null) != (expected != state))
        {
            for (int i = 0; i < header; i++)
            {
                byte mask = token[i & 7];
                mask = (byte)(mask << 3 | mask >> 5);
                data[i] = (byte)(data[i] ^ mask);
            }
        }

        int count;
        byte[] plain;
        if (!isCompressed)
        {
            count = header;
            plain = data;
        }
        else
        {
            // A compressed payload starts with a 4-byte uncompressed length in byte order 2, 0, 3,
            // 1. The compressed data begins at offset 4.
            count = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[count];
            Decompress(data, 4, plain);
        }

        if (isAscii && check == expected - 12)
        {
            // ASCII entries store one byte per character, and each byte is widened directly to a
            // char. Otherwise the bytes are read as UTF-16 little-endian.
            char[] chars = new char[count];
            for (int i = 0; i < count; i++)
            {
                chars[i] = (char)plain[i];
            }

            result = new string(chars);
        }
        else
        {
            result = Encoding.Unicode.GetString(plain, 0, plain.Length);
        }

        check += (((-1094144247 + baseMask) ^ mixMask) + (3 & check)) << 5;
        // If the check value does not match, the decoded text is replaced by a number formatted
        // from the id and header.
        if (check != expected - 12 + ((((baseMask ^ 1052782107) + mixMask) + ((expected - 12) & 3)) << 5))
        {
            int number = ((id + header) ^ ((baseMask + -1093768956) ^ mixMask)) ^
                         (check & (1094145521 - baseMask + mixMask));
            StringBuilder format = new StringBuilder();
            int symbol = baseMask + -1094144140 - mixMask;
            format.Append((char)(byte)symbol);
            result = number.ToString(format.ToString());
        }

        if (!skipCache && cache)
        {
            // Interning lets repeated lookups return the same string instance.
            result = string.Intern(result);
            _cache[id] = result;
            // Once the cache holds this many entries, the reader is closed and the key material
            // dropped. A later miss reopens the resource from the start.
            if (_cache.Count == 1094144321 - baseMask + mixMask)
            {
                lock (_cache)
                {
                    _reader.CloseStream();
                    _reader = null;
                    _sharedKey = null;
                    _publicKeyToken = null;
                }
            }
        }

        return result;
    }

    /// -----------------------------------------------------------------------------------------
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        // GetName can throw in some hosting contexts. Parsing FullName gives an equivalent name
        // without that call.
        AssemblyName assemblyName;
        try
        {
            assemblyName = assembly.GetName();
        }
        catch
        {
            assemblyName = new AssemblyName(assembly.FullName);
        }

        return assemblyName;
    }

    /// -----------------------------------------------------------------------------------------
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        // An empty token is normalized to null so callers need only one test for "no token".
        if (token != null && token.Length == 0)
        {
            token = null;
        }

        return token;
    }

    /// -----------------------------------------------------------------------------------------
    private static void Decompress(byte[] input, int offset, byte[] output)
    {
        int outputPosition = 0;
        int control = 0;
        int bit = 128;
        int outputLength = output.Length;

        while (outputPosition < outputLength)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = input[offset++];
            }

            if ((control & bit) != 0)
            {
                // Reference layout: the top 6 bits of the first byte give the copy length minus 3,
                // and the low 10 bits of both bytes give the distance. For example, 0x0C 0x05
                // copies 6 bytes from 5 back.
                int copyCount = (input[offset] >> 2) + 3;
                int distance = (input[offset] << 8 | input[offset + 1]) & 1023;
                offset += 2;
                int source = outputPosition - distance;
                // A distance reaching before the output start ends decoding early, and the rest of
                // the output keeps its zero bytes.
                if (source < 0)
                {
                    return;
                }

                // Copies byte by byte, so overlapping runs repeat data: with distance 1, the
                // previous byte is repeated.
                while (--copyCount >= 0 && outputPosition < outputLength)
                {
                    output[outputPosition++] = output[source++];
                }
            }
            else
            {
                output[outputPosition++] = input[offset++];
            }
        }
    }

    [Flags]
    private enum ResourceOptions
    {
        None = 0,
        Initialized = 16
    }

    private sealed class ResourceReader
    {
        private Stream _stream;
        private byte[] _buffer;

        public ResourceReader(Stream stream)
        {
            _stream = stream;
            _buffer = new byte[4];
        }

        /// -----------------------------------------------------------------------------------------
        public Stream GetStream()
        {
            return _stream;
        }

        /// -----------------------------------------------------------------------------------------
        public short ReadInt16()
        {
            Fill(2);
            // Both readers assemble values little-endian from the shared 4-byte buffer.
            return (short)(_buffer[0] | _buffer[1] << 8);
        }

        /// -----------------------------------------------------------------------------------------
        public int ReadInt32()
        {
            Fill(4);
            return _buffer[0] | _buffer[1] << 8 | _buffer[2] << 16 | _buffer[3] << 24;
        }

        /// -----------------------------------------------------------------------------------------
        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// -----------------------------------------------------------------------------------------
        private void Fill(int count)
        {
            int offset = 0;
            int read;
            // A single byte goes through ReadByte, which signals end of stream with -1 instead of
            // 0.
            if (count == 1)
            {
                read = _stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }

                _buffer[0] = (byte)read;
                return;
            }

            // Stream.Read may return fewer bytes than asked, so reading loops until count bytes
            // arrive. Hitting the end first throws EndOfStreamException.
            do
            {
                read = _stream.Read(_buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }

                offset += read;
            } while (offset < count);
        }

        /// -----------------------------------------------------------------------------------------
        public void CloseStream()
        {
            Stream stream = _stream;
            _stream = null;
            if (stream != null)
            {
                stream.Close();
            }

            _buffer = null;
        }

        /// -----------------------------------------------------------------------------------------
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] bytes = new byte[count];
            int total = 0;
            do
            {
                int read = _stream.Read(bytes, total, count);
                if (read == 0)
                {
                    break;
                }

                total += read;
                count -= read;
            } while (count > 0);

            if (total != bytes.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
                bytes = trimmed;
            }

            return bytes;
        }
    }
}
