// The obfuscator's string decoder of Ellavan.AuditCoreHelpers (StringTable), moved here whole out of
// C.cs. Not built (csproj Compile Remove): its encrypted resource and helper types are not in the
// tree, and no string is decoded. StringTable.Standin.cs is built in its place (returns the key's
// number as text).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
  private static byte[] publicKeyToken;
  private static byte[] cachedKey;
  private static int state;
  private static int seed;
  private static ConcurrentDictionary<int, string> cache;
  private static int hashValue;
  private static TableFlags flags;
  private static short keyLength;
  private static EncryptedResourceReader reader;

  [MethodImpl(MethodImplOptions.NoInlining)]
  static StringTable()
  {
    int num = 1057607423;
    int index = 1449126335 ^ num;
    StringTable.cache = new ConcurrentDictionary<int, string>();
    StringTable.seed += ~-(-~-~~-(-~~(713105288 + num ^ index)));
    StringTable.flags |= TableFlags.Initialized;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static string GetString(int index)
  {
    string value;
    return StringTable.cache.TryGetValue(index, out value) ? value : StringTable.DecryptString(index, true);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static string DecryptString(int index, bool intern)
  {
    int num1 = -1738444942;
    int num2 = -683408175 + num1;
    string result = (string) null;
    bool lookUp = false;
    while (true)
    {
      // After a redirect the loop checks the cache again for the new index before reading the
      // stream.
      if (lookUp && StringTable.cache.TryGetValue(index, out result))
        return result;
      lookUp = true;
      int hash;
      int options;
      int length;
      int savedState;
      int expected;
      int check;
      byte[] data;
      byte[] token;
      byte[] xorKey;
      // All reads share one stream position, so seeking and reading must stay inside this lock.
      lock (StringTable.cache)
      {
        // The resource is opened and its header read only once, on first use, or again after the
        // reader was released.
        if (StringTable.reader == null)
        {
          Assembly executingAssembly = Assembly.GetExecutingAssembly();
          StringTable.state |= 136271411 - num1 ^ num2;
          StringBuilder nameBuilder = new StringBuilder();
          int chars = (399244081 ^ num1) - num2;
          nameBuilder.Append((char) chars).Append((char) (chars >> 16));
          chars = -402472010 - num1 ^ num2;
          nameBuilder.Append((char) chars).Append((char) (chars >> 16));
          chars = num1 + 402799697 + num2;
          nameBuilder.Append((char) (chars >> 16)).Append((char) chars);
          chars = -401685580 - num1 ^ num2;
          nameBuilder.Append((char) chars).Append((char) (chars >> 16));
          chars = 402209873 + num1 + num2;
          nameBuilder.Append((char) (chars >> 16)).Append((char) chars);
          StringTable.reader = new EncryptedResourceReader(executingAssembly.GetManifestResourceStream(nameBuilder.ToString()));
          short storedKeyLength = (short) (StringTable.reader.ReadInt16() ^ (short) (-~-~~-(-~~(138129208 ^ num1 ^ num2))));
          if (storedKeyLength != 0)
            StringTable.cachedKey = StringTable.reader.ReadBytes(storedKeyLength);
          else
            StringTable.keyLength = (short) (StringTable.reader.ReadInt16() ^ (short) ~-~-(-~~-~(134645362 - num1 - num2)));
          StringTable.publicKeyToken = StringTable.GetPublicKeyToken(StringTable.GetAssemblyName(executingAssembly));
          hash = StringTable.seed;
          hash ^= num1 + 409150469 + num2;
          StringTable.seed = 0;
          long fingerprint = AssemblyFingerprint.ComputeFingerprint();
          hash ^= (int) (uint) fingerprint;
          hash ^= 458727536 - num1 - num2;
          hash ^= num1 ^ -281939923 ^ num2;
          int checksum = -1070117903 - num1 - num2 ^ hash;
          int step = -138142908 ^ num1 ^ num2;
          IValueHolder<int> values = ((IEnumerableSource<int>) new IteratorHost.ChecksumEnumerator(134669235 - num1 - num2) { Seed = checksum }).GetEnumerator();
          try
          {
            while (values.IsAvailable())
            {
              int value = values.GetCurrent();
              checksum ^= value - step;
              step -= checksum + 3 >> 8;
            }
          }
          finally
          {
            if (values != null)
              values.Execute();
          }
          hash ^= ~-~-(-~~-~(1060381851 ^ num1 ^ num2));
          hash = checksum * (-683413124 + num1 ^ num2) % (162410914 - num1 - num2) + hash;
          StringTable.state = StringTable.state & 403104551 - num1 - num2 ^ (-683409579 + num1 ^ num2);
          StringTable.hashValue = hash;
          if ((StringTable.flags & TableFlags.Initialized) == TableFlags.None)
            StringTable.state = num1 ^ -138104693 ^ num2;
        }
        else
          hash = StringTable.hashValue;

        if (StringTable.state == 683452137 - num1 + num2)
        {
          char[] marker = new char[3];
          marker[0] = (char) (num1 + -683408215 ^ num2);
          marker[1] = '0';
          marker[2] = (char) (683408263 - num1 + num2);
          result = new string(marker);
          return result;
        }
        int offset = index ^ (num1 ^ -2035051096 ^ num2) ^ hash;
        offset ^= num1 + 696616358 + num2;
        StringTable.reader.GetStream().Position = (long) offset;
        if (StringTable.cachedKey != null)
        {
          xorKey = StringTable.cachedKey;
        }
        else
        {
          short currentKeyLength = StringTable.keyLength == (short) -1 ? (short) (StringTable.reader.ReadInt16() ^ (138123400 ^ num1 ^ num2) ^ offset) : StringTable.keyLength;
          if (currentKeyLength == (short) 0)
          {
            xorKey = (byte[]) null;
          }
          else
          {
            xorKey = StringTable.reader.ReadBytes(currentKeyLength);
            for (int i = 0; i != xorKey.Length; ++i)
              xorKey[i] ^= (byte) (StringTable.hashValue >> ((3 & i) << 3));
          }
        }
        int header = StringTable.reader.ReadInt32() ^ offset ^ -~-~~-(-~~(num1 + -1789548836 - num2)) ^ hash;
        // A redirect entry points to another index; the loop starts again with it.
        if (header == (683408175 - num1 ^ num2))
        {
          byte[] redirect = StringTable.reader.ReadBytes(4);
          index = (1244235457 ^ num1) + num2 ^ hash;
          index = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -index;
          continue;
        }
        savedState = StringTable.state;
        expected = num1 + -681800365 ^ num2;
        check = savedState - 12;
        options = header;
        length = header & 951843630 - num1 + num2;
        data = StringTable.reader.ReadBytes(length);
        token = StringTable.publicKeyToken;
      }

      bool asciiEncoded = (options & (num1 ^ 935598897) - num2) != 0;
      bool compressed = (options & num1 + 2012814411 + num2) != 0;
      bool skipCache = (options & (num1 ^ -675013839 ^ num2)) != 0;
      byte keyByte = xorKey[1];
      int count = data.Length;
      byte carry = (byte) (11 + count ^ keyByte + 7);
      uint generator = (xorKey[0] | (uint) xorKey[2] << 8) + ((uint) carry << 3);
      ushort bits = 0;
      for (int i = 0; i < count; ++i)
      {
        if ((i & 1) == 0)
        {
          generator = generator * (uint) (134883250 - num1 - num2) + (uint) (-685606130 + num1 ^ num2);
          bits = (ushort) (generator >> 16);
        }
        byte low = (byte) bits;
        bits >>= 8;
        byte encrypted = data[i];
        data[i] = (byte) (keyByte ^ encrypted ^ 3 + carry ^ low);
        carry = encrypted;
      }
      // The extra mask from the public key token applies only when the assembly is signed, and
      // depends on the state check.
      if ((token != null) != (expected != savedState))
      {
        for (int i = 0; i < length; ++i)
        {
          byte mask = token[7 & i];
          mask = (byte) (mask << 3 | mask >> 5);
          data[i] = (byte) (data[i] ^ mask);
        }
      }
      int resultLength;
      byte[] plain;
      // When compressed, the first four bytes hold the output length in a mixed byte order, and
      // the data follows from offset 4.
      if (!compressed)
      {
        resultLength = length;
        plain = data;
      }
      else
      {
        resultLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
        plain = new byte[resultLength];
        StringTable.Decompress(data, 4, plain);
      }
      if (asciiEncoded && check == expected - 12)
      {
        char[] chars = new char[resultLength];
        for (int i = 0; i < resultLength; ++i)
          chars[i] = (char) plain[i];
        result = new string(chars);
      }
      else
        result = Encoding.Unicode.GetString(plain, 0, plain.Length);
      check += (num1 ^ 138142542) + num2 + (3 & check) << 5;
      if (check != expected - 12 + ((num1 + -683408182 ^ num2) + (expected - 12 & 3) << 5))
      {
        int number = length + index ^ (134854983 ^ num1) + num2 ^ check & 134670530 - num1 - num2;
        StringBuilder format = new StringBuilder();
        int formatChar = -134669149 + num1 + num2;
        format.Append((char) (byte) formatChar);
        result = number.ToString(format.ToString());
      }
      // Entries marked to skip the cache, and calls with intern false, are decoded again on every
      // request.
      if (!skipCache & intern)
      {
        result = string.Intern(result);
        StringTable.cache[index] = result;
        // Once the cache reaches a set count, the reader and keys are released. Later misses
        // reopen the resource.
        if (StringTable.cache.Count == (-138142840 ^ num1 ^ num2))
        {
          lock (StringTable.cache)
          {
            StringTable.reader.Close();
            StringTable.reader = (EncryptedResourceReader) null;
            StringTable.cachedKey = (byte[]) null;
            StringTable.publicKeyToken = (byte[]) null;
          }
        }
      }
      return result;
    }
  }

  /// <summary>
  /// Falls back to parsing FullName when GetName throws.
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
  /// An empty token is turned into null, so "unsigned" is always represented by null.
  /// </summary>
  private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
  {
    byte[] maybe = assemblyName.GetPublicKeyToken();
    if (maybe != null && maybe.Length == 0)
      maybe = (byte[]) null;
    return maybe;
  }

  /// <summary>
  /// Expands a back-reference stream into target until target is full. Each control byte flags the
  /// next eight items, low bit first. A set bit means a two-byte pair: the top 6 bits of the first
  /// byte plus 3 give the length (3..66), and the low 10 bits give the distance back (0..1023). For
  /// example, bytes 0x08 0x05 copy 5 bytes starting 5 back.
  /// </summary>
  private static void Decompress(byte[] source, int offset, byte[] target)
  {
    int written = 0;
    int mask = 128;
    int control = 0;
    int total = target.Length;
    while (written < total)
    {
      if ((mask = mask << 1) == 256)
      {
        mask = 1;
        control = source[offset++];
      }
      if ((control & mask) != 0)
      {
        int count = (source[offset] >> 2) + 3;
        int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
        offset += 2;
        // A distance reaching before the start of the output stops decoding and leaves the rest of
        // target zero.
        int from = written - distance;
        if (from < 0)
          return;
        // Copies byte by byte, so an overlapping copy (distance smaller than count) repeats recent
        // output.
        while ((count = count - 1) >= 0 && written < total)
          target[written++] = target[from++];
      }
      else
        target[written++] = source[offset++];
    }
  }

  [Flags]
  private enum TableFlags
  {
    None = 0,
    Initialized = 16,
  }

  private sealed class EncryptedResourceReader
  {
    private Stream stream;
    private byte[] buffer;

    public EncryptedResourceReader(Stream stream)
    {
      this.stream = stream;
      this.buffer = new byte[4];
    }

    public Stream GetStream()
    {
      return this.stream;
    }

    /// <summary>
    /// Little-endian: byte 0 is the low byte.
    /// </summary>
    public short ReadInt16()
    {
      this.Fill(2);
      return (short) (this.buffer[0] | this.buffer[1] << 8);
    }

    public int ReadInt32()
    {
      this.Fill(4);
      return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
    }

    private static void ThrowEndOfStream()
    {
      throw new EndOfStreamException();
    }

    /// <summary>
    /// Loops because Stream.Read may return fewer bytes than asked. Running out throws
    /// EndOfStreamException.
    /// </summary>
    private void Fill(int count)
    {
      int offset = 0;
      int read;
      if (count == 1)
      {
        read = this.stream.ReadByte();
        if (read == -1)
          EncryptedResourceReader.ThrowEndOfStream();
        this.buffer[0] = (byte) read;
        return;
      }
      do
      {
        read = this.stream.Read(this.buffer, offset, count - offset);
        if (read == 0)
          EncryptedResourceReader.ThrowEndOfStream();
        offset += read;
      }
      while (offset < count);
    }

    /// <summary>
    /// Clearing the field before closing makes a second Close do nothing.
    /// </summary>
    public void Close()
    {
      Stream current = this.stream;
      this.stream = (Stream) null;
      if (current != null)
        current.Close();
      this.buffer = (byte[]) null;
    }

    /// <summary>
    /// Unlike Fill, a short stream does not throw. A shorter array holding only the bytes read is
    /// returned. A negative count throws.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
      if (count < 0)
        throw new ArgumentOutOfRangeException();
      byte[] result = new byte[count];
      int read = 0;
      do
      {
        // Passes the remaining count as the length, which stays within the array because read plus
        // count is always the array length.
        int chunk = this.stream.Read(result, read, count);
        if (chunk == 0)
          break;
        read += chunk;
        count -= chunk;
      }
      while (count > 0);
      if (read != result.Length)
      {
        byte[] copy = new byte[read];
        Buffer.BlockCopy((Array) result, 0, (Array) copy, 0, read);
        result = copy;
      }
      return result;
    }
  }
}
