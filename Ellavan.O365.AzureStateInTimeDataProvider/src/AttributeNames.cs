/*
 * Looks up strings by integer id, decoding them on demand from a manifest resource of the
 * executing assembly and keeping each result in a shared cache. On the first miss, Decode opens
 * the resource and reads its header. It then derives a per-assembly state from the assembly's
 * identity and a checksum, and stores it in static fields for later calls. Each entry is found at
 * a position computed from the id and that state. Its bytes are unmasked with a keyed generator
 * and optionally with the public key token, then optionally decompressed, turned into text and
 * interned.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AttributeNames
{
	/// <summary>
	/// Reads little-endian integers and byte runs from the resource stream; it loops because
	/// Stream.Read may return fewer bytes than asked for.
	/// </summary>
	private sealed class ResourceStreamReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceStreamReader(Stream source)
		{
			stream = source;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			// Low byte first: the bytes 0x34 then 0x12 give 0x1234.
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// A count of 1 uses ReadByte; any other count loops until that many bytes are in the
		/// 4-byte buffer, so only counts up to 4 fit. A stream that ends early raises
		/// EndOfStreamException.
		/// </summary>
		private void Fill(int count)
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
		/// Nulls both fields, so this instance can't be used again; Decode drops its reference and
		/// builds a new reader when it next needs one.
		/// </summary>
		public void Close()
		{
			Stream source = stream;
			stream = null;
			if (source != null)
			{
				source.Close();
			}
			buffer = null;
		}

		/// <summary>
		/// Unlike Fill, a stream that ends early is not an error: the array is trimmed to the bytes
		/// actually read. A count of 0 returns an empty array.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int offset = 0;
			do
			{
				int read = stream.Read(array, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != array.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(array, 0, trimmed, 0, offset);
				array = trimmed;
			}
			return array;
		}
	}

	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	private static int tamperState;

	private static int seedState;

	/// <summary>
	/// Holds decoded strings by id; it is also the lock object that serialises all use of the
	/// shared reader and its stream position.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// The derived state computed once per opened reader; its four bytes, lowest first, mask
	/// per-entry key bytes, and later calls reuse it instead of recomputing.
	/// </summary>
	private static int assemblyKey;

	private static DecodeOptions options;

	private static short keyLength;

	private static ResourceStreamReader reader;

	/// <summary>
	/// Seeds seedState and sets a bit in options; Decode tests that bit after building the reader.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static AttributeNames()
	{
		int seed = -329803435;
		int offset = -814689522 + seed;
		cache = new ConcurrentDictionary<int, string>();
		seedState += ~-(-~~-~-~((-930994026 ^ seed) - offset));
		options |= (DecodeOptions)16;
	}

	/// <summary>
	/// Returns the cached string when present; otherwise decodes the entry and asks Decode to cache
	/// it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string Lookup2(int id)
	{
		if (cache.TryGetValue(id, out string value))
		{
			return value;
		}
		return Decode(id, true);
	}

	/// <summary>
	/// Reads one entry under the lock, following redirect entries until a real one is found, then
	/// unmasks and converts the bytes outside the lock using the locals captured inside it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decode(int id, bool cacheResult)
	{
		int key = -1741345421;
		int mask = -1670002432 ^ key;
		string result = null;
		int state = 0;
		int length = 0;
		int flags = 0;
		int tamper = 0;
		int expected = 0;
		int check = 0;
		byte[] keyBytes = null;
		byte[] data = null;
		byte[] token = null;
		while (true)
		{
			bool redirected = false;
			lock (cache)
			{
				// Runs on the first miss and again after the reader has been released. The header
				// gives either one shared key for all entries, or a key length that is fixed, or
				// read per entry when it is -1.
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					tamperState = tamperState | 1814317442 + key - mask;
					StringBuilder name = new StringBuilder();
					int chars = -1275172599 - key + mask;
					name.Append((char)chars).Append((char)(chars >> 16));
					chars = key ^ -1133057781 ^ mask;
					name.Append((char)chars).Append((char)(chars >> 16));
					chars = -2087973348 + key + mask;
					name.Append((char)(chars >> 16)).Append((char)chars);
					chars = -1132793365 - key ^ mask;
					name.Append((char)chars).Append((char)(chars >> 16));
					chars = -1944922363 + key - mask;
					name.Append((char)(chars >> 16)).Append((char)chars);
					reader = new ResourceStreamReader(assembly.GetManifestResourceStream(name.ToString()));
					short sharedKeyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~((key ^ 1670031701) + mask)));
					if (sharedKeyLength != 0)
					{
						sharedKey = reader.ReadBytes(sharedKeyLength);
					}
					else
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-(-~~(key + 1670003203 ^ mask))));
					}
					// An empty token is stored as null.
					publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
					// seedState is read once and then zeroed; the assembly key from
					// IntegrityChecker and the iterator checksum are folded into the state.
					state = seedState;
					state ^= -1268887366 - key + mask;
					seedState = 0;
					long assemblyHash = IntegrityChecker.ComputeAssemblyKey();
					state ^= (int)assemblyHash;
					state ^= 2136765371 + key - mask;
					state ^= -1393937380 - key + mask;
					int checksum = 608543036 ^ key ^ mask ^ state;
					int step = -1669983653 - key - mask;
					ITypedCursor<int> cursor = ((ITypedSequence<int>)new SequenceIterators.MaskingIterator((1670002424 ^ key) + mask) { Input = checksum }).GetEnumerator();
					try
					{
						while (cursor.MoveNext())
						{
							int value = cursor.Current();
							checksum ^= value - step;
							step -= checksum + 3 >> 8;
						}
					}
					finally
					{
						if (cursor != null)
						{
							cursor.Dispose();
						}
					}
					state ^= -~-~-~~-~(851842809 - key + mask);
					state += checksum * (-1669978477 - key - mask) % (key + 1840413739 ^ mask);
					tamperState = tamperState & key + 2081142386 - mask ^ (-1669976982 - key ^ mask);
					assemblyKey = state;
					if (((int)options & -~~-(-~-~~-~((key ^ -1670002416) - mask))) == 0)
					{
						tamperState = -1812663110 - key + mask;
					}
				}
				else
				{
					state = assemblyKey;
				}
				// In this state a fixed three-character string is returned without reading any
				// entry.
				if (tamperState == (key ^ -1670028614 ^ mask))
				{
					return new string(new char[3]
					{
						(char)(key + 1812707160 - mask),
						'0',
						(char)(-1669983842 - key ^ mask)
					});
				}
				// Each id maps to its own stream offset through the derived state, so the same id
				// lands elsewhere if the state differs.
				int position = id ^ -1294851121 + key - mask ^ state;
				position ^= key ^ -1376149413 ^ mask;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					keyBytes = sharedKey;
				}
				else
				{
					short storedLength = (keyLength == -1) ? ((short)(reader.ReadInt16() ^ key + 1812734579 - mask ^ position)) : keyLength;
					if (storedLength == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = reader.ReadBytes(storedLength);
						for (int i = 0; i != keyBytes.Length; i++)
						{
							// Byte i is XORed with byte (i mod 4) of assemblyKey: i=0 uses bits
							// 0–7, i=1 bits 8–15, and i=4 wraps back to bits 0–7.
							keyBytes[i] ^= (byte)(assemblyKey >> ((3 & i) << 3));
						}
					}
				}
				length = reader.ReadInt32() ^ position ^ -~-~-~~-~(key ^ -405911370 ^ mask) ^ state;
				// A length equal to a marker value makes this a redirect. The next 4 bytes give
				// another id, which is looked up in the cache and then decoded in a new pass of
				// the loop, taking the lock again.
				if (length == -1812707074 - key + mask)
				{
					byte[] target = reader.ReadBytes(4);
					id = key ^ 405911371 ^ mask ^ state;
					id = (target[2] | (target[3] << 16) | (target[0] << 8) | (target[1] << 24)) ^ -id;
					redirected = true;
				}
				else
				{
					tamper = tamperState;
					expected = -1811099258 - key + mask;
					check = tamper - 12;
					// The raw header keeps the flag bits tested below; the mask leaves just the
					// byte count.
					flags = length;
					length &= key + 1938419225 | mask;
					data = reader.ReadBytes(length);
					token = publicKeyToken;
				}
			}
			if (!redirected)
			{
				break;
			}
			if (cache.TryGetValue(id, out result))
			{
				return result;
			}
		}
		bool isAnsi = (flags & -738965248 - key + mask) != 0;
		bool isCompressed = (flags & key + -334776576 - mask) != 0;
		bool skipCache = (flags & (key ^ -2088093954) + mask) != 0;
		// A keyed generator yields 16 fresh bits every two bytes, low byte first. Each output byte
		// is seed ^ cipher ^ (3 + previous cipher byte) ^ keystream byte, so every byte depends on
		// the one before it.
		byte seed = keyBytes[1];
		int dataLength = data.Length;
		byte previous = (byte)(dataLength + 11 ^ seed + 7);
		uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
		ushort bits = 0;
		for (int i = 0; i < dataLength; i++)
		{
			if ((i & 1) == 0)
			{
				generator = generator * (uint)(-1669802751 - key ^ mask) + (uint)(key + 1672514781 + mask);
				bits = (ushort)(generator >> 16);
			}
			byte low = (byte)bits;
			bits >>= 8;
			byte current = data[i];
			data[i] = (byte)(seed ^ current ^ 3 + previous ^ low);
			previous = current;
		}
		if ((token != null) != (expected != tamper))
		{
			// Each byte is XORed with token byte (i mod 8) rotated left 3 bits; for example, 0x81
			// becomes 0x0C.
			for (int i = 0; i < length; i++)
			{
				byte mix = token[7 & i];
				mix = (byte)((mix << 3) | (mix >> 5));
				data[i] = (byte)(data[i] ^ mix);
			}
		}
		int resultLength;
		byte[] plain;
		if (!isCompressed)
		{
			resultLength = length;
			plain = data;
		}
		else
		{
			// The first four bytes hold the output length in shuffled byte order; the packed data
			// starts at offset 4.
			resultLength = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
			plain = new byte[resultLength];
			Decompress(data, 4, plain);
		}
		// The one-byte-per-character form widens each byte to a char; otherwise the bytes are read
		// as UTF-16 little-endian.
		if (isAnsi && check == expected - 12)
		{
			char[] characters = new char[resultLength];
			for (int i = 0; i < resultLength; i++)
			{
				characters[i] = (char)plain[i];
			}
			result = new string(characters);
		}
		else
		{
			result = Encoding.Unicode.GetString(plain, 0, plain.Length);
		}
		check += (key ^ -1670002303) - mask + (3 & check) << 5;
		// If the adjusted check value does not match the one derived from expected, the text is
		// replaced by a number formatted with a one-character format string.
		if (check != expected - 12 + (key + 1669983897 + mask + (expected - 12 & 3) << 5))
		{
			int number = id + length ^ -1669047202 - key - mask ^ check & (-1670001651 ^ key ^ mask);
			StringBuilder format = new StringBuilder();
			int formatChar = key + 1669983858 + mask;
			format.Append((char)(byte)formatChar);
			result = number.ToString(format.ToString());
		}
		// Results are interned and cached unless their flag or the caller says otherwise. Once the
		// cache reaches a fixed size, the reader and key material are released, and a later miss
		// reopens them.
		if (!skipCache & cacheResult)
		{
			result = string.Intern(result);
			cache[id] = result;
			if (cache.Count == (-1670002341 ^ key ^ mask))
			{
				lock (cache)
				{
					reader.Close();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// GetName can throw; the fallback parses FullName instead.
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

	private static byte[] GetPublicKeyToken(AssemblyName name)
	{
		byte[] array = name.GetPublicKeyToken();
		if (array != null && array.Length == 0)
		{
			array = null;
		}
		return array;
	}

	/// <summary>
	/// Each control byte gives eight flags, lowest bit first. A clear bit copies one literal byte.
	/// A set bit reads two bytes: a count of (b0 &gt;&gt; 2) + 3 and a distance made of the low 2
	/// bits of b0 and all of b1. For example, 0x08 0x05 copies 5 bytes from 5 back. A distance that
	/// reaches before the start stops decoding.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int bit = 128;
		int flags = 0;
		int length = target.Length;
		while (written < length)
		{
			if ((bit = bit << 1) == 256)
			{
				bit = 1;
				flags = source[offset++];
			}
			if ((flags & bit) != 0)
			{
				int count = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 1023;
				offset += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while (--count >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}
}
