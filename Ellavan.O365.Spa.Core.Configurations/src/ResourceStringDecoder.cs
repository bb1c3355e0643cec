/*
 * Turns integer ids into strings read from a resource stream in the executing assembly; the
 * configuration classes pass these strings as the paramName of their ArgumentNullException throws.
 * GetString checks a concurrent cache and otherwise calls Decode. Under a lock on the cache,
 * Decode opens the resource through ResourceStreamReader on first use, derives a stream key, seeks
 * to an offset computed from the id, and reads key bytes and a length-prefixed payload. Outside
 * the lock it unscrambles the payload, may mix in the assembly's public key token, may decompress,
 * and builds the string. Results may be interned and cached. Once the cache reaches a set count,
 * the stream and key material are released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStringDecoder
{
  /// <summary>
  /// The executing assembly's public key token, or null when it has none. It is cleared together
  /// with the reader when the cache is released.
  /// </summary>
  private static byte[] publicKeyToken;

  private static byte[] sharedKey;

  /// <summary>
  /// Shared across calls. One value makes Decode return a fixed short string before reading
  /// anything, and a per-call snapshot feeds the checks that choose single-byte output and guard
  /// the final result.
  /// </summary>
  private static int state;

  /// <summary>
  /// Adjusted in the static constructor, then consumed and reset to zero the first time Decode
  /// derives the stream key.
  /// </summary>
  private static int seed;

  private static ConcurrentDictionary<int, string> cache;

  /// <summary>
  /// Derived when the reader is opened and reused while it stays open; its four bytes, cycled,
  /// unmask per-entry key bytes.
  /// </summary>
  private static int streamKey;

  /// <summary>
  /// One bit of flags, tested after key setup, decides whether state is overwritten.
  /// </summary>
  private static DecodeFlags flags;

  /// <summary>
  /// Fixed per-entry key length, read from the header when there is no shared key; -1 means each
  /// entry stores its own length.
  /// </summary>
  private static short keyLength;

  /// <summary>
  /// Non-null only between the first decode and the cache release. While it is null, the next cache
  /// miss reopens the resource and derives all keys again.
  /// </summary>
  private static ResourceStreamReader reader;

  /// <summary>
  /// Runs before any GetString call, so the cache exists and seed and flags hold their starting
  /// adjustments when Decode first runs.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  static ResourceStringDecoder()
  {
    cache = new ConcurrentDictionary<int, string>();
    seed += -743311852;
    flags |= (DecodeFlags) 16;
  }

  /// <summary>
  /// Reads little-endian integers and byte blocks from the resource stream, reusing one four-byte
  /// buffer for the integers.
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

    public Stream GetBaseStream()
    {
      return stream;
    }

    public short ReadInt16()
    {
      FillBuffer(2);
      // Little-endian: the bytes 0x34, 0x12 give 0x1234.
      return (short) (buffer[0] | buffer[1] << 8);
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
    /// Loops until count bytes are in the buffer because Stream.Read may return fewer than asked;
    /// reaching the end first throws EndOfStreamException. A count of 1 takes the ReadByte path
    /// instead.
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

        buffer[0] = (byte) read;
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
    /// The stream is nulled before it is closed, so a second call has nothing to close. The buffer
    /// is dropped too, so the reader cannot be used again.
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

    /// <summary>
    /// Unlike FillBuffer, this does not throw at end of stream; it stops early and trims the
    /// result. Asking for 10 bytes with 6 left returns a 6-byte array.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
      if (count < 0)
      {
        throw new ArgumentOutOfRangeException();
      }

      byte[] result = new byte[count];
      int total = 0;
      do
      {
        int read = stream.Read(result, total, count);
        if (read == 0)
        {
          break;
        }

        total += read;
        count -= read;
      }
      while (count > 0);
      if (total != result.Length)
      {
        byte[] trimmed = new byte[total];
        Buffer.BlockCopy(result, 0, trimmed, 0, total);
        result = trimmed;
      }

      return result;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static string GetString(int id)
  {
    ConcurrentDictionary<int, string> strings = cache;
    // A cache hit returns without taking the lock. Concurrent misses for one id may each decode
    // under the lock, and each then stores the same value.
    return !strings.TryGetValue(id, out string cached) ? Decode(id, true) : cached;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static string Decode(int id, bool cacheable)
  {
    int salt = -1461054326;
    int mix = -319687041 + salt;
    int key;
    int length, check, expected, stateSnapshot, header;
    byte[] payload, keyData, tokenBytes;
    string result = null;
    bool redirected = false;

    // Repeats only when an entry redirects to another id. Each pass takes and releases the lock,
    // and a redirect target already in the cache is returned without reading.
    while (true)
    {
      if (redirected && cache.TryGetValue(id, out result))
      {
        return result;
      }

      bool lockTaken = false;
      ConcurrentDictionary<int, string> syncRoot = cache;
      try
      {
        // Locking on the cache object serialises all stream access, since every seek and read
        // moves the one shared stream position.
        Monitor.Enter(syncRoot, ref lockTaken);
        // An open reader means the keys were already derived, so only the saved streamKey is
        // needed.
        if (reader != null)
        {
          key = streamKey;
        }
        else
        {
          Assembly executingAssembly = Assembly.GetExecutingAssembly();
          state = state | salt ^ 1026460929 ^ mix;
          StringBuilder nameBuilder = new StringBuilder();
          int chunk = -516095883 + salt + mix;
          nameBuilder.Append((char) chunk).Append((char) (chunk >> 16));
          chunk = (490094468 ^ salt) - mix;
          nameBuilder.Append((char) chunk).Append((char) (chunk >> 16));
          chunk = salt + 216733303 ^ mix;
          nameBuilder.Append((char) (chunk >> 16)).Append((char) chunk);
          chunk = (salt ^ 487145349) - mix;
          nameBuilder.Append((char) chunk).Append((char) (chunk >> 16));
          chunk = salt + 217126527 ^ mix;
          nameBuilder.Append((char) (chunk >> 16)).Append((char) chunk);
          chunk = 857090443 - salt + mix;
          nameBuilder.Append((char) chunk).Append((char) (chunk >> 16));
          // The resource name is assembled from the constants at run time. If no such resource
          // exists, the stream is null and the first read throws.
          Stream stream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
          reader = new ResourceStreamReader(stream);
          // A nonzero first value gives the length of one key block shared by every entry. Zero
          // means a second value is read into keyLength for per-entry keys.
          short sharedKeyLength = (short) (reader.ReadInt16() ^ (short) ~-(-~~-~-~-~((1026953155 ^ salt) - mix)));
          if (sharedKeyLength != 0)
          {
            sharedKey = reader.ReadBytes(sharedKeyLength);
          }
          else
          {
            keyLength = (short) (reader.ReadInt16() ^ (short) ~-(-~-~~-~-~(1053187950 - salt ^ mix)));
          }

          AssemblyName assemblyName = GetAssemblyName(executingAssembly);
          publicKeyToken = GetPublicKeyToken(assemblyName);
          // seed is used once here and zeroed, and the key also mixes in the value returned by
          // TickSource.be().
          key = seed;
          seed = 0;
          key ^= (514590281 ^ salt) - mix;
          long ticks = TickSource.be();
          key ^= (int) (uint) ticks;
          key ^= 796314684 - salt ^ mix;
          key ^= (737408153 ^ salt) + mix;
          int hash = -2063446357 + salt ^ mix ^ key;
          int step = 1053171720 - salt - mix;
          SeedSequence sequence = new SeedSequence(-1053171605 + salt + mix);
          sequence.al = hash;
          // Each value the sequence yields is folded into hash while step changes every round, so
          // the result depends on every value and their order. The finally block calls Refresh
          // even if the loop throws.
          ITypedValue<int> enumerator = ((IValueSequence<int>) sequence).GetEnumerator();
          try
          {
            while (enumerator.IsReady())
            {
              int value = enumerator.__nd4cca4d7efad12d4e971935e();
              hash ^= value - step;
              step -= 3 + hash >> 8;
            }
          }
          finally
          {
            if (enumerator != null)
            {
              enumerator.Refresh();
            }
          }

          key ^= -~~-~-~-~(-675448567 + salt - mix);
          key += hash * ((1026951996 ^ salt) - mix) % (347428718 - salt + mix);
          state = state & (-758521629 ^ salt) + mix ^ 1053178391 - salt - mix;
          streamKey = key;
          if (((int) flags & -~-~~-~-~-~(-1053171619 + salt ^ mix)) == 0)
          {
            state = (salt ^ -1026640837) + mix;
          }
        }

        // When state holds this value, the method returns a fixed three-character string at once,
        // reading and caching nothing.
        if (state == -319643079 + salt - mix)
        {
          char[] tamperChars = new char[3];
          tamperChars[0] = (char) (1026957275 ^ salt ^ mix);
          tamperChars[1] = '0';
          tamperChars[2] = (char) (salt + -319686953 - mix);
          result = new string(tamperChars);
          return result;
        }

        // The entry's offset comes from the id mixed with the key, so the same id maps to a
        // different offset under a different key.
        int position = id ^ 2075647971 - salt + mix ^ key;
        position ^= 511598554 + salt - mix;
        reader.GetBaseStream().Position = (long) position;
        // Key bytes come from the shared block if one was loaded; otherwise they come from the
        // entry and are unmasked with streamKey bytes 0 to 3 in turn. For i = 5, (5 & 3) << 3 = 8
        // selects the second byte.
        if (sharedKey != null)
        {
          keyData = sharedKey;
        }
        else
        {
          short keyDataLength;
          if (keyLength == -1)
          {
            keyDataLength = (short) (reader.ReadInt16() ^ (1053184786 - salt ^ mix) ^ position);
          }
          else
          {
            keyDataLength = keyLength;
          }

          if (keyDataLength == 0)
          {
            keyData = null;
          }
          else
          {
            keyData = reader.ReadBytes(keyDataLength);
            for (int i = 0; i != keyData.Length; i++)
            {
              keyData[i] ^= (byte) (streamKey >> ((3 & i) << 3));
            }
          }
        }

        // The length value also carries flag bits. One exact value marks a redirect, whose next
        // four bytes, reordered and mixed with the key, give the id to look up next.
        length = reader.ReadInt32() ^ position ^ -~-~~-~-(-~~((-803366656 ^ salt) - mix)) ^ key;
        if (length == (-1053171603 + salt ^ mix))
        {
          byte[] redirectBytes = reader.ReadBytes(4);
          id = (salt ^ 803366652) + mix ^ key;
          id = (redirectBytes[2] | redirectBytes[3] << 16 | redirectBytes[0] << 8 | redirectBytes[1] << 24) ^ -id;
          redirected = true;
          continue;
        }

        expected = salt + -318079227 - mix;
        stateSnapshot = state;
        check = stateSnapshot - 12;
        header = length;
        // header keeps the full value for the flag tests after the lock; the mask leaves only the
        // byte count to read.
        length &= (salt ^ -758521732) + mix;
        payload = reader.ReadBytes(length);
        // Everything the decoding needs is copied to locals here, so the unscrambling below runs
        // without holding the lock.
        tokenBytes = publicKeyToken;
      }
      finally
      {
        if (lockTaken)
        {
          Monitor.Exit(syncRoot);
        }
      }

      break;
    }

    // Three header bits choose single-byte characters, decompression, and whether the result may
    // be cached.
    bool isAnsi = (header & 2126913427 - salt - mix) != 0;
    bool compressed = (header & (-1120526461 ^ salt ^ mix)) != 0;
    bool noCache = (header & 217183871 + salt - mix) != 0;
    // keyData needs at least three bytes: bytes 0 and 2 seed the generator, and byte 1 is XORed
    // into every output byte.
    byte keySeed = keyData[1];
    int payloadLength = payload.Length;
    byte previous = (byte) (payloadLength + 11 ^ 7 + keySeed);
    uint generator = (keyData[0] | (uint) keyData[2] << 8) + ((uint) previous << 3);
    ushort mask = 0;
    // The generator advances on even indexes and yields 16 bits: the low byte is used first and
    // the high byte on the next index. Each output also uses the previous scrambled byte, so bytes
    // must be processed in order from the start.
    for (int index = 0; index < payloadLength; index++)
    {
      if ((1 & index) == 0)
      {
        generator = generator * (uint) ((salt ^ -1026741122) + mix) + (uint) (1055702614 - salt - mix);
        mask = (ushort) (generator >> 16);
      }

      byte low = (byte) mask;
      mask >>= 8;
      byte current = payload[index];
      payload[index] = (byte) (keySeed ^ current ^ previous + 3 ^ low);
      previous = current;
    }

    // Runs when a token exists and the state snapshot equals expected. Each token byte, picked by
    // i & 7, is first rotated left 3 bits, so 0x81 becomes 0x0C.
    if ((tokenBytes != null) != (expected != stateSnapshot))
    {
      for (int i = 0; i < length; i++)
      {
        byte keyByte = tokenBytes[i & 7];
        keyByte = (byte) (keyByte << 3 | keyByte >> 5);
        payload[i] = (byte) (payload[i] ^ keyByte);
      }
    }

    int decodedLength;
    byte[] decoded;
    if (!compressed)
    {
      decodedLength = length;
      decoded = payload;
    }
    else
    {
      // A compressed payload starts with the decoded size in shuffled byte order: byte 1 is the
      // highest, then bytes 0, 3 and 2. The data starts at offset 4.
      decodedLength = payload[2] | payload[0] << 16 | payload[3] << 8 | payload[1] << 24;
      decoded = new byte[decodedLength];
      Decompress(payload, 4, decoded);
    }

    // Single-byte output widens each byte to one char; otherwise the bytes are read as UTF-16
    // little-endian, two per character.
    if (isAnsi && check == expected - 12)
    {
      char[] chars = new char[decodedLength];
      for (int k = 0; k < decodedLength; k++)
      {
        chars[k] = (char) decoded[k];
      }

      result = new string(chars);
    }
    else
    {
      result = Encoding.Unicode.GetString(decoded, 0, decoded.Length);
    }

    // If check no longer matches the value derived from expected, the string is replaced by a
    // number formatted with a one-character format string.
    check += (1026957308 ^ salt ^ mix) + (check & 3) << 5;
    if (check != expected - 12 + (319687168 - salt + mix + (expected - 12 & 3) << 5))
    {
      int number = length + id ^ (-320328473 + salt ^ mix) ^ check & 319688334 - salt + mix;
      StringBuilder format = new StringBuilder();
      int formatChar = salt + -319686969 ^ mix;
      format.Append((char) (byte) formatChar);
      result = number.ToString(format.ToString());
    }

    // Only results allowed by both the header bit and the caller are interned and cached. At a set
    // cache count the stream is closed and the key material dropped, so a later miss starts over
    // from the resource.
    if (!noCache & cacheable)
    {
      result = string.Intern(result);
      cache[id] = result;
      if (cache.Count == (-1026956880 ^ salt) + mix)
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
  /// Falls back to parsing FullName when GetName throws, so a name is always returned.
  /// </summary>
  private static AssemblyName GetAssemblyName(Assembly assembly)
  {
    AssemblyName name;
    try
    {
      name = assembly.GetName();
    }
    catch
    {
      name = new AssemblyName(assembly.FullName);
    }

    return name;
  }

  /// <summary>
  /// Turns an empty token into null, so later code only has to test for null.
  /// </summary>
  private static byte[] GetPublicKeyToken(AssemblyName name)
  {
    byte[] token = name.GetPublicKeyToken();
    if (token != null)
    {
      if (token.Length == 0)
      {
        token = null;
      }
    }

    return token;
  }

  /// <summary>
  /// A control byte gives flags for the next eight items, read from the lowest bit up. A clear bit
  /// copies one literal byte; a set bit reads two bytes holding a count and a 10-bit distance back
  /// into the output.
  /// </summary>
  private static void Decompress(byte[] source, int offset, byte[] target)
  {
    int written = 0;
    int from;
    int control = 0;
    int bit = 128;
    int total = target.Length;
    while (written < total)
    {
      if ((bit = bit << 1) == 256)
      {
        bit = 1;
        control = source[offset++];
      }

      if ((control & bit) != 0)
      {
        // For the bytes 0x09, 0x05: count = (9 >> 2) + 3 = 5 and distance = 0x0905 & 1023 = 261,
        // so 5 bytes are copied from 261 back. Copying byte by byte lets a short distance repeat
        // recent output.
        int count = (source[offset] >> 2) + 3;
        int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
        offset += 2;
        from = written - distance;
        // A distance reaching before the start of the output ends decoding and leaves the rest of
        // target as zeros; copies also stop once target is full.
        if (from < 0)
        {
          return;
        }

        while ((count = count - 1) >= 0 && written < total)
        {
          target[written++] = target[from++];
        }
      }
      else
        target[written++] = source[offset++];
    }
  }
}
