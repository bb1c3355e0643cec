/*
 * Maps integer ids to strings stored in an embedded manifest resource and keeps decoded strings in
 * a concurrent cache. GetString(int) answers from the cache when it can; otherwise the
 * two-argument overload runs. On its first run that overload opens the resource reader and derives
 * a lookup key from seed, the assembly fingerprint and a mixing loop. Each lookup seeks to an
 * offset computed from the id and key, reads key bytes and a header, may follow a redirect to
 * another id, and reads the payload, all under a lock on the cache. The payload is then
 * unscrambled, optionally decompressed and turned into text outside the lock.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static partial class StringResolver
{
	private static byte[] tokenKey;

	private static byte[] sharedKey;

	private static int flags;

	private static int seed;

	private static ConcurrentDictionary<int, string> cache;

	private static int resolvedKey;

	private static byte mode;

	private static short keyLength;

	private static ResourceReader reader;

	/// <summary>
	/// Creates the cache and adjusts seed, which the first lookup consumes and then zeroes; it also
	/// sets a bit in mode that the first lookup tests when settling flags.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int seedA = -2035583741;
		int seedB = 1834820326 ^ seedA;
		cache = new ConcurrentDictionary<int, string>();
		seed += ~-(-~~-~-~(-723995814 + seedA - seedB));
		mode |= 16;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		if (cache.TryGetValue(id, out var value))
		{
			return value;
		}
		return GetString(id, cacheResult: true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetString(int id, bool cacheResult)
	{
		int mixA = 1838170227;
		int mixB = 928428873 + mixA;
		int temp;
		int key;
		StringBuilder builder;
		byte[] data;
		string result = null;
		byte[] keyBytes;
		int rawHeader;
		int variant;
		int header;
		byte[] token;
		int storedFlags;
		int marker;
		// The first pass skips the cache check because the caller just made it; passes after a
		// redirect check the cache for the new id before locking.
		for (bool firstPass = true; ; firstPass = false)
		{
			if (!firstPass && cache.TryGetValue(id, out result))
			{
				return result;
			}
			// The reader's stream position is shared, so seeking and reading stay under this lock;
			// every value needed afterwards is copied into locals before the lock is released.
			lock (cache)
			{
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					Assembly callingAssembly = Assembly.GetCallingAssembly();
					flags |= 311412401 - mixA - mixB;
					builder = new StringBuilder();
					temp = mixA ^ -378039345 ^ mixB;
					builder.Append((char)temp).Append((char)(temp >> 16));
					temp = -391156551 - mixA + mixB;
					builder.Append((char)temp).Append((char)(temp >> 16));
					temp = -377515066 ^ mixA ^ mixB;
					builder.Append((char)(temp >> 16)).Append((char)temp);
					temp = 847402042 - mixA - mixB;
					builder.Append((char)temp).Append((char)(temp >> 16));
					temp = (mixA ^ 378104886) + mixB;
					builder.Append((char)(temp >> 16)).Append((char)temp);
					temp = 846812208 - mixA - mixB;
					builder.Append((char)temp).Append((char)(temp >> 16));
					temp = -378498101 ^ mixA ^ mixB;
					builder.Append((char)(temp >> 16)).Append((char)temp);
					// The resource name is assembled character by character from constants.
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(builder.ToString());
					reader = new ResourceReader(manifestResourceStream);
					short keyHeader = (short)(reader.cj() ^ (short)(-~-~~-~-(-~~(mixA + 928429853 - mixB))));
					// Nonzero means one shared key of that many bytes for every entry; zero means
					// the next value is a key length, and -1 there makes each entry carry its own
					// length.
					if (keyHeader == 0)
					{
						keyLength = (short)(reader.cj() ^ (short)(-~~-(-~-~~(309799086 - mixA ^ mixB))));
					}
					else
					{
						sharedKey = reader.cn(keyHeader);
					}
					// Replaces the caller with this assembly, so the token always comes from this
					// assembly.
					callingAssembly = executingAssembly;
					AssemblyName assemblyName = GetAssemblyName(callingAssembly);
					tokenKey = GetPublicKeyToken(assemblyName);
					key = seed;
					seed = 0;
					key ^= 1472248579 + mixA - mixB;
					// Here frame three of the caller check is this method, declared in this
					// assembly, so the real fingerprint returns and its low 32 bits enter the key.
					long fingerprint = AssemblyFingerprint.ComputeFingerprint();
					key ^= (int)(uint)fingerprint;
					key ^= mixA ^ -635039884 ^ mixB;
					key ^= 728571723 - mixA - mixB;
					int baseKey = key;
					int accumulator = mixA + -1354343667 ^ mixB ^ baseKey;
					int step = (914967754 ^ mixA) + mixB;
					int total = accumulator;
					foreach (int item in (l<int>)new EnumeratorTypes.RangeEnumerator(mixA + -309802033 | mixB) { Total = total })
					{
						accumulator ^= item - step;
						step -= accumulator + 3 >> 8;
					}
					int mixed = accumulator * (309807324 - mixA - mixB) % (mixA + -282060354 + mixB);
					key ^= -~-~-~~-(-~~(-209839044 - mixA - mixB));
					key = mixed + key;
					resolvedKey = key;
					flags = flags & (1032375387 + mixA ^ mixB) ^ (mixA ^ 914974395) + mixB;
					if ((mode & -~-~-~~-~(-309802022 + mixA ^ mixB)) == 0)
					{
						flags = 309845993 - mixA - mixB;
					}
				}
				else
				{
					key = resolvedKey;
				}
				// In this case a fixed three-character string is returned without reading the
				// resource or caching it.
				if (flags == (mixA + 928389011 ^ mixB))
				{
					char[] chars = new char[3];
					chars[0] = (char)(309802119 - mixA - mixB);
					chars[1] = '0';
					chars[2] = (char)(mixA + -309801943 + mixB);
					result = new string(chars);
					return result;
				}
				int offset = id ^ (mixA ^ -318751007 ^ mixB) ^ key;
				offset ^= -97143278 - mixA + mixB;
				reader.bp().Position = offset;
				if (sharedKey != null)
				{
					keyBytes = sharedKey;
				}
				else
				{
					short length = ((keyLength != -1) ? keyLength : ((short)(reader.cj() ^ (-914974620 ^ mixA ^ mixB) ^ offset)));
					if (length == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = reader.cn(length);
						// Repeats resolvedKey's bytes low to high every four positions; index 5
						// shifts by (3 & 5) << 3 = 8, the second-lowest byte.
						for (int i = 0; i != keyBytes.Length; i++)
						{
							keyBytes[i] ^= (byte)(resolvedKey >> ((3 & i) << 3));
						}
					}
				}
				header = reader.ck() ^ offset ^ -~~-(-~-~-~~(1834719554 + mixA - mixB)) ^ key;
				// A redirect entry holds a new id in four bytes ordered 2, 0, 3, 1 from low to
				// high; continue leaves the lock and the next pass looks that id up.
				if (header == (-928428875 - mixA | mixB))
				{
					byte[] redirect = reader.cn(4);
					id = (mixA ^ 57822646) - mixB ^ key;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					continue;
				}
				storedFlags = flags;
				marker = 311344045 - mixA ^ mixB;
				rawHeader = header;
				variant = storedFlags - 12;
				// Low bits of the header give the payload length; higher bits are the flags tested
				// after the lock.
				header &= -41366576 + mixA + mixB;
				data = reader.cn(header);
				token = tokenKey;
			}
			break;
		}
		bool asciiEncoded = (rawHeader & 1383543855 - mixA - mixB) != 0;
		bool compressed = (rawHeader & mixA + 1837681617 + mixB) != 0;
		bool transient = (rawHeader & (mixA ^ -378096689 ^ mixB)) != 0;
		byte[] keyCopy = keyBytes;
		byte[] buffer = data;
		byte[] keyData = keyCopy;
		byte keySeed = keyData[1];
		int count = buffer.Length;
		// Seeds the chain from the length and key byte 1; with count 4 and keySeed 2 it is 15 ^ 9
		// = 6.
		byte previous = (byte)(11 + count ^ 7 + keySeed);
		uint generator = keyData[0] + ((uint)keyData[2] << 8) + ((uint)previous << 3);
		int position = 0;
		for (ushort stream = 0; position < count; position++)
		{
			// The generator advances on even positions; the even byte uses the low half of its top
			// 16 bits, the odd byte the high half.
			if ((1 & position) == 0)
			{
				generator = generator * (uint)(-309588018 + mixA + mixB) + (uint)(mixA ^ -917492468 ^ mixB);
				stream = (ushort)(generator >> 16);
			}
			byte low = (byte)stream;
			stream >>= 8;
			byte current = buffer[position];
			// previous holds the scrambled input byte, not the output, so each byte depends on the
			// one stored before it.
			buffer[position] = (byte)(keySeed ^ current ^ previous + 3 ^ low);
			previous = current;
		}
		data = buffer;
		if ((token != null) != (storedFlags != marker))
		{
			for (int k = 0; k < header; k++)
			{
				byte rotated = token[k & 7];
				// Rotates the token byte left by three; 0x81 becomes 0x0C, and k & 7 cycles over
				// the eight token bytes.
				rotated = (byte)((rotated << 3) | (rotated >> 5));
				data[k] ^= rotated;
			}
		}
		int decodedLength;
		byte[] decoded;
		if (!compressed)
		{
			decoded = data;
			decodedLength = header;
		}
		else
		{
			// The first four payload bytes give the decoded length, ordered 2, 3, 0, 1 from low to
			// high; data starts at offset 4.
			decodedLength = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
			decoded = new byte[decodedLength];
			Decompress(data, 4, decoded);
		}
		// One byte per char only when the ASCII flag is set and storedFlags equals marker;
		// otherwise the whole buffer is read as UTF-16.
		if (asciiEncoded && variant == marker - 12)
		{
			char[] chars = new char[decodedLength];
			for (int l = 0; l < decodedLength; l++)
			{
				chars[l] = (char)decoded[l];
			}
			result = new string(chars);
		}
		else
		{
			result = Encoding.Unicode.GetString(decoded, 0, decoded.Length);
		}
		variant += -309801904 + mixA + mixB + (variant & 3) << 5;
		// On a mismatch the decoded text is replaced by an integer built from id, header and
		// variant, formatted with a one-character format string.
		if (variant != marker - 12 + ((mixA ^ -914967632 ^ mixB) + (marker - 12 & 3) << 5))
		{
			int formatted = id + header ^ mixA + -308865463 + mixB ^ variant & 309803324 - mixA - mixB;
			builder = new StringBuilder();
			temp = -309801943 + mixA + mixB;
			builder.Append((char)(byte)temp);
			result = formatted.ToString(builder.ToString());
		}
		// Transient entries are decoded again on every request; the rest are interned, so repeated
		// ids share one string instance.
		if (!transient & cacheResult)
		{
			result = string.Intern(result);
			cache[id] = result;
			// When the cache reaches exactly five entries, the reader and key arrays are dropped,
			// and a later miss goes through the setup branch again.
			if (cache.Count == 5)
			{
				bool lockTaken = false;
				ConcurrentDictionary<int, string> obj = cache;
				try
				{
					Monitor.Enter(obj, ref lockTaken);
					reader.cm();
					reader = null;
					sharedKey = null;
					tokenKey = null;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(obj);
					}
				}
			}
		}
		return result;
	}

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
	/// Normalizes an empty token to null, so callers test only for null.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// Expands back-reference compressed data until target is full: each flag byte covers the next
	/// eight items, lowest bit first, where a set bit is a two-byte copy and a clear bit a literal.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int num = 0;
		int num2 = 0;
		int num3 = 128;
		int num4 = target.Length;
		while (num < num4)
		{
			// num3 starts at 128, so the first shift reaches 256 and reads a flag byte before any
			// item.
			if ((num3 <<= 1) == 256)
			{
				num3 = 1;
				num2 = source[offset++];
			}
			if ((num2 & num3) != 0)
			{
				// Length is the top six bits plus 3 (3 to 66), distance the low ten bits; bytes
				// 0x09 0x10 give length 5 and distance 0x110 = 272.
				int num5 = (source[offset] >> 2) + 3;
				int num6 = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				int num7 = num - num6;
				// A distance reaching before the start of output ends decoding, leaving the rest
				// of target zero.
				if (num7 < 0)
				{
					return;
				}
				// Copies one byte at a time, so a distance shorter than the length repeats the
				// recent bytes as a run.
				while ((num5 = num5 - 1) >= 0 && num < num4)
				{
					target[num++] = target[num7++];
				}
			}
			else
			{
				target[num++] = source[offset++];
			}
		}
	}

	private sealed partial class ResourceReader
	{
		private Stream stream;

		/// <summary>
		/// Four bytes, enough for the largest fixed-size value read here.
		/// </summary>
		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}
	}
}
