/*
 * Resolves integer ids to strings stored in an encoded manifest resource of this assembly.
 * LookupString serves from a concurrent cache and otherwise calls Decode. Under a lock, Decode
 * lazily opens the resource, derives a per-process key, seeks to the entry for the id, and reads
 * its flags, key block and payload. Outside the lock it unmasks the payload, optionally
 * decompresses it and builds an ASCII or UTF-16 string. Decoded strings are interned and cached
 * unless the entry forbids it, and once the cache reaches a set size the resource and keys are
 * released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static partial class ResourceStrings
{
	/// <summary>
	/// Public key token of this assembly, or null when it has none; used as an eight-byte repeating
	/// mask over decoded payloads.
	/// </summary>
	private static byte[] publicKeyToken;

	/// <summary>
	/// Key bytes shared by all entries when the resource header gives a non-zero length; otherwise
	/// each entry has its own key block.
	/// </summary>
	private static byte[] sharedKey;

	private static int state;

	private static int seed;

	/// <summary>
	/// Decoded strings by id; also the lock object guarding the reader and key state inside Decode.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// Key derived on first open and reused by every later lookup until the reader is released.
	/// </summary>
	private static int decodeKey;

	private static DecoderOptions options;

	/// <summary>
	/// When it is -1, each entry's key length is read from the stream instead of using this fixed
	/// value.
	/// </summary>
	private static short keyLength;

	private static ResourceStreamReader reader;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int baseKey = -35820663;
		int offsetKey = 1991490422 - baseKey;
		cache = new ConcurrentDictionary<int, string>();
		seed += -~~-~-(-~-~~(-375036070 + baseKey - offsetKey));
		options |= DecoderOptions.RuntimeVariableEqualsNullCheckGenerator;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string LookupString(int id)
	{
		if (cache.TryGetValue(id, out var value))
		{
			return value;
		}
		return Decode(id, intern: true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decode(int id, bool intern)
	{
		int baseKey = 1721889555;
		int offsetKey = baseKey + -808529376;
		string text = null;
		int key = 0;
		int flags = 0;
		int length = 0;
		int currentState = 0;
		int checkState = 0;
		int expectedState = 0;
		byte[] data = null;
		byte[] tokenKey = null;
		byte[] blockKey = null;
		// Loops only when an entry redirects to another id; each pass checks the cache for the new
		// id before seeking again.
		while (true)
		{
			bool redirected = false;
			bool lockTaken = false;
			ConcurrentDictionary<int, string> syncRoot = cache;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				// First call, or first call after the reader was released: opens the resource,
				// reads the header and derives decodeKey. Later calls only reuse decodeKey.
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					state = state | (1344840870 ^ baseKey) - offsetKey;
					StringBuilder builder = new StringBuilder();
					int chars = 2098387021 - baseKey ^ offsetKey;
					builder.Append((char)chars).Append((char)(chars >> 16));
					chars = -271322582 + baseKey - offsetKey;
					builder.Append((char)chars).Append((char)(chars >> 16));
					chars = baseKey ^ 1893406246 ^ offsetKey;
					builder.Append((char)(chars >> 16)).Append((char)chars);
					chars = baseKey + -2098305085 + offsetKey;
					builder.Append((char)chars).Append((char)(chars >> 16));
					chars = -1122641843 - baseKey - offsetKey;
					builder.Append((char)(chars >> 16)).Append((char)chars);
					chars = (-1892111936 ^ baseKey) + offsetKey;
					builder.Append((char)chars).Append((char)(chars >> 16));
					chars = -1659709366 - baseKey - offsetKey;
					builder.Append((char)chars);
					Stream manifestResourceStream = assembly.GetManifestResourceStream(builder.ToString());
					reader = new ResourceStreamReader(manifestResourceStream);
					// A non-zero header length means one shared key block follows; zero means a
					// fixed per-entry key length follows instead.
					short sharedLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~-~(1659711080 + baseKey ^ offsetKey)));
					if (sharedLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~~-(-~~((baseKey ^ 1355908412) - offsetKey)))));
					}
					else
					{
						sharedKey = reader.ReadBytes(sharedLength);
					}
					AssemblyName assemblyName = GetAssemblyName(assembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					key = seed;
					key ^= 2092742044 - baseKey ^ offsetKey;
					seed = 0;
					// The key mixes in this token, so every entry position and length below
					// depends on it.
					long token = IntegrityGuard.GetIntegrityToken();
					key ^= (int)(uint)token;
					key ^= (baseKey ^ -1166146405) + offsetKey;
					key ^= baseKey + -389759684 - offsetKey;
					int mix = baseKey ^ -387883492 ^ offsetKey ^ key;
					int step = 808529493 - baseKey + offsetKey;
					Sequences.NumberIterator numbers = new Sequences.NumberIterator(baseKey ^ -1355888162 ^ offsetKey)
					{
						Key = mix
					};
					IValueCursor<int> cursor = ((IIterableSource<int>)numbers).GetEnumerator();
					try
					{
						// Folds each value from the number sequence into mix, and step shrinks by
						// a shifted copy of mix each round.
						while (cursor.IsAvailable())
						{
							int value = cursor.GetValue();
							mix ^= value - step;
							step -= mix + 3 >> 8;
						}
					}
					finally
					{
						cursor?.Refresh();
					}
					int scrambled = mix * (-1659712269 - baseKey - offsetKey) % (baseKey + -785017397 ^ offsetKey);
					key ^= -~~-(-~-~~-~((-557809774 ^ baseKey) + offsetKey));
					key = scrambled + key;
					state = state & baseKey + -540094062 - offsetKey ^ (baseKey ^ -1355897278) + offsetKey;
					decodeKey = key;
					if (((int)options & -~~-~-~-~(1659717579 + baseKey ^ offsetKey)) == 0)
					{
						state = (baseKey ^ 1355842558) - offsetKey;
					}
				}
				else
				{
					key = decodeKey;
				}
				// In this state no entry is read and a fixed three-character string is returned
				// without caching.
				if (state == (-1659739748 - baseKey ^ offsetKey))
				{
					char[] value = new char[3]
					{
						(char)((baseKey ^ 1355888280) - offsetKey),
						'0',
						(char)(baseKey + 1659717650 + offsetKey)
					};
					text = new string(value);
					return text;
				}
				// The entry's stream position is derived from the id and the key.
				int position = id ^ (baseKey ^ 412467498 ^ offsetKey) ^ key;
				position ^= -828431967 - baseKey - offsetKey;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					blockKey = sharedKey;
				}
				else
				{
					// Without a shared key, each entry carries a key block whose byte i is
					// unmasked with bits 8*(i%4) upward of decodeKey.
					short blockLength = ((keyLength != -1) ? keyLength : ((short)(reader.ReadInt16() ^ (baseKey ^ -1355893934 ^ offsetKey) ^ position)));
					if (blockLength == 0)
					{
						blockKey = null;
					}
					else
					{
						blockKey = reader.ReadBytes(blockLength);
						for (int i = 0; i != blockKey.Length; i++)
						{
							blockKey[i] ^= (byte)(decodeKey >> ((3 & i) << 3));
						}
					}
				}
				// The length word also carries flags. One special value marks a redirect whose
				// next four bytes give another id; otherwise it is masked to the payload size, and
				// its other bits hold the ascii, compressed and no-cache flags.
				length = reader.ReadInt32() ^ position ^ ~-~-(-~~-~(baseKey + -997671953 - offsetKey)) ^ key;
				if (length == (-1355888168 ^ baseKey) + offsetKey)
				{
					byte[] target = reader.ReadBytes(4);
					id = -694886390 + baseKey ^ offsetKey ^ key;
					// Target bytes 2, 0, 3 and 1 fill bits 0, 8, 16 and 24 of the new id.
					id = (target[2] | (target[3] << 16) | (target[0] << 8) | (target[1] << 24)) ^ -id;
					redirected = true;
				}
				else
				{
					currentState = state;
					expectedState = (baseKey ^ -1358548928) + offsetKey;
					flags = length;
					// checkState carries the state out of the lock and is checked after decoding.
					checkState = currentState - 12;
					length &= -540093921 + baseKey - offsetKey;
					data = reader.ReadBytes(length);
					tokenKey = publicKeyToken;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncRoot);
				}
			}
			if (!redirected)
			{
				break;
			}
			if (cache.TryGetValue(id, out text))
			{
				return text;
			}
		}
		// Everything from here works only on locals, so it runs without holding the lock.
		bool asciiOnly = (flags & 1882271200 - baseKey + offsetKey) != 0;
		bool compressed = (flags & 1338954272 + baseKey - offsetKey) != 0;
		bool noCache = (flags & 1345400288 - baseKey + offsetKey) != 0;
		byte[] encoded = data;
		byte[] keyBytes = blockKey;
		// Reads bytes 0 to 2 of the key block, so the block needs at least three bytes.
		byte salt = keyBytes[1];
		int count = encoded.Length;
		byte previous = (byte)(count + 11 ^ (7 + salt));
		uint generator = (keyBytes[0] | ((uint)keyBytes[2] << 8)) + ((uint)previous << 3);
		ushort pending = 0;
		// Each output byte is the input XOR salt, 3 plus the previous encoded byte, and one
		// generator byte. The linear congruential generator advances every second byte, and its
		// upper 16 bits supply two masks, low byte first.
		for (int j = 0; j < count; j++)
		{
			if ((1 & j) == 0)
			{
				generator = generator * (uint)(baseKey + -808348741 ^ offsetKey) + (uint)(811060387 - baseKey + offsetKey);
				pending = (ushort)(generator >> 16);
			}
			byte mask = (byte)pending;
			pending >>= 8;
			byte current = encoded[j];
			encoded[j] = (byte)(salt ^ current ^ (3 + previous) ^ mask);
			previous = current;
		}
		// The token mask cycles over 8 token bytes, each rotated left by 3 before the XOR.
		if ((tokenKey != null) != !(expectedState == currentState))
		{
			for (int k = 0; k < length; k++)
			{
				byte b = tokenKey[7 & k];
				b = (byte)((b << 3) | (b >> 5));
				encoded[k] = (byte)(encoded[k] ^ b);
			}
		}
		byte[] bytes;
		int textLength;
		if (!compressed)
		{
			bytes = encoded;
			textLength = length;
		}
		else
		{
			// A compressed payload starts with its uncompressed length, with bytes 2, 3, 0 and 1
			// filling bits 0, 8, 16 and 24; the compressed data follows at offset 4.
			textLength = encoded[2] | (encoded[0] << 16) | (encoded[3] << 8) | (encoded[1] << 24);
			bytes = new byte[textLength];
			Decompress(encoded, 4, bytes);
		}
		// ASCII entries map each byte to one char; the rest decode as little-endian UTF-16.
		if (asciiOnly && checkState == expectedState - 12)
		{
			char[] value = new char[textLength];
			for (int l = 0; l < textLength; l++)
			{
				value[l] = (char)bytes[l];
			}
			text = new string(value);
		}
		else
		{
			text = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
		}
		checkState += -808529249 + baseKey - offsetKey + (3 & checkState) << 5;
		// If the state captured under the lock differs from the expected one, the text becomes a
		// number formatted with a one-character format string.
		if (checkState != expectedState - 12 + ((baseKey ^ -1355888545) + offsetKey + (expectedState - 12 & 3) << 5))
		{
			int number = id + length ^ (-1658813858 - baseKey ^ offsetKey) ^ checkState & (-1355887415 ^ baseKey) + offsetKey;
			StringBuilder format = new StringBuilder();
			int formatChar = -808529320 + baseKey ^ offsetKey;
			format.Append((char)(byte)formatChar);
			text = number.ToString(format.ToString());
		}
		// Caching is skipped for no-cache entries or when intern is false. Reaching a fixed cache
		// count closes the stream and clears the keys, so a later miss takes the first-open path
		// again.
		if (!noCache & intern)
		{
			text = string.Intern(text);
			cache[id] = text;
			if (cache.Count == (baseKey ^ 1355887965) - offsetKey)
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
		return text;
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

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] token = assemblyName.GetPublicKeyToken();
		// An empty token is normalized to null.
		if (token != null && token.Length == 0)
		{
			token = null;
		}
		return token;
	}

	/// <summary>
	/// Back-reference decoder: a flag byte governs the next eight items, low bit first. A clear bit
	/// copies one literal byte. A set bit reads a two-byte reference whose length is the first
	/// byte's top six bits plus 3 and whose distance is the low 10 bits; for example, 0x05 0x10
	/// copies 4 bytes from 272 back. It stops if a reference points before the start, and runs are
	/// clipped at the target's end.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int flagBits = 0;
		// Starting at 128, the first shift gives 256, so a flag byte is read before the first
		// item.
		int bit = 128;
		int total = target.Length;
		while (written < total)
		{
			if ((bit = bit << 1) == 256)
			{
				bit = 1;
				flagBits = source[offset++];
			}
			if ((flagBits & bit) != 0)
			{
				int run = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				int start = written - distance;
				if (start < 0)
				{
					return;
				}
				while ((run = run - 1) >= 0 && written < total)
				{
					target[written++] = target[start++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}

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

		/// <summary>
		/// Little-endian.
		/// </summary>
		public short ReadInt16()
		{
			Fill(2);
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
		/// Loops until count bytes are buffered and throws EndOfStreamException if the stream ends
		/// first.
		/// </summary>
		private void Fill(int count)
		{
			int offset = 0;
			int read;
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

		public void Close()
		{
			Stream current = stream;
			stream = null;
			current?.Close();
			buffer = null;
		}

		/// <summary>
		/// Returns fewer bytes than asked, trimmed to what was read, when the stream ends early; a
		/// negative count throws.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int offset = 0;
			do
			{
				int read = stream.Read(result, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != result.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(result, 0, trimmed, 0, offset);
				result = trimmed;
			}
			return result;
		}
	}
}
