using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
// The obfuscator's string decoder: its encrypted resource and its ProtectionFlags type are not in
// the tree, and no string is decoded here. Kept out of the compile; src/StringDecoder.Standin.cs stands in.
#if OBFUSCATOR_STRING_DECODER
internal static partial class StringDecoder
{
	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	private static int state;

	private static int seedOffset;
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, string> cache;
	private static int seed;

	private static ProtectionFlags flags;
	private static short keyLength;
	private static BinaryStreamReader reader;

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static StringDecoder()
	{
		int baseValue = 20818289;
		int mask = -800098256 ^ baseValue;
		cache = new System.Collections.Concurrent.ConcurrentDictionary<int, string>();
		seedOffset += -~-~-~~-~-~(-1094050750 + baseValue - mask);
		flags |= (ProtectionFlags)16;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string GetString(int id) {
		// Every id goes through the cache first; only a miss takes the decoding path, and that
		// path stores its result for later calls.
		return cache.TryGetValue(id, out string value) ? value : DecodeString(id, true);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static string DecodeString(int id, bool cacheResult) {
		StringBuilder builder;
		Assembly assembly;
		int key1 = -939224681, key2 = key1 + 1556959610, mixedSeed, chunk;
		byte[] data;
		string result = null;
		byte[] stringKey;
		byte[] keyToken;
		int offset, length, headerFlags, stateBase, savedState, lengthMarker;
		bool redirected = false;
		for (; ; )
		{
			// A redirect entry jumps back here with a new id. The lock has been released by then,
			// so another thread may already have cached the target string.
			if (redirected && cache.TryGetValue(id, out result))
			{
				return result;
			}
			lock (cache)
			{
				// The reader is null on first use and again after the cache-size threshold further
				// down has closed the stream. In both cases the resource and its keys are loaded
				// again.
				if (reader == null)
				{
					assembly = Assembly.GetExecutingAssembly();
					state = state | (-1555349240 - key1 + key2);
					builder = new StringBuilder();
					chunk = -858500465 ^ key1 ^ key2;
					builder.Append((char)chunk).Append((char)(chunk >> 16));
					chunk = 2094297477 + key1 - key2;
					builder.Append((char)chunk).Append((char)(chunk >> 16));
					chunk = -857975634 - key1 ^ key2;
					builder.Append((char)(chunk >> 16)).Append((char)chunk);
					chunk = 858499936 + key1 + key2;
					builder.Append((char)chunk).Append((char)(chunk >> 16));
					chunk = -857910651 ^ key1 ^ key2;
					builder.Append((char)(chunk >> 16)).Append((char)chunk);
					Stream resourceStream = assembly.GetManifestResourceStream(builder.ToString());
					reader = new BinaryStreamReader(resourceStream);
					short headerKeyLength = (short)(reader.ReadInt16() ^ ~-~-(-~-~~-~(1556989230 + key1 - key2)));
					// A non-zero header length means one shared key serves every entry. Otherwise
					// each entry may carry its own key, and the second header value gives its
					// length.
					if (headerKeyLength != 0)
					{
						sharedKey = reader.ReadBytes(headerKeyLength);
					}
					else
					{
						keyLength = (short)(reader.ReadInt16() ^ ~-(-~~-~-~(-1556942718 - key1 ^ key2)));
					}
					AssemblyName assemblyName = GetAssemblyName(assembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					// The static constructor sets seedOffset, and it is folded into the seed
					// exactly once. Zeroing it here keeps a later reload from mixing it in a
					// second time.
					mixedSeed = seedOffset;
					seedOffset = 0;
					mixedSeed ^= key1 + 865309458 + key2;
					// The seed depends on the integrity token, so entry offsets only come out
					// right when that token has the value the resource was built against.
					long integrityToken = IntegrityChecker.GetIntegrityToken();
					mixedSeed ^= (int)integrityToken;
					mixedSeed ^= -7999167 - key1 ^ key2;
					mixedSeed ^= (1008769436 ^ key1) + key2;
					int initialSeed = mixedSeed;
					int step = (key1 ^ 321555699) + key2;
					int accumulator = 1692802244 - key1 ^ key2 ^ initialSeed;
					Iterators.TransformSequence sequence = new Iterators.TransformSequence(-321489754 - key1 - key2);
					sequence.Seed = accumulator;
					IEnumerableSource<int> source = sequence;
					ICurrentEnumerator<int> enumerator = source.GetEnumerator();
					// The finally block always runs the enumerator's Refresh, even when the mixing
					// loop throws part-way through.
					try
					{
						while (enumerator.MoveNext())
						{
							int value = enumerator.Current();
							accumulator ^= value - step;
							step -= accumulator + 3 >> 8;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Refresh();
						}
					}
					mixedSeed ^= -~~-(-~-~~(1360164426 + key1 ^ key2));
					mixedSeed += accumulator * ((321560587 ^ key1) + key2) % (-293748075 - key1 - key2);
					state = state & (-53120236 ^ key1) - key2 ^ (1556965374 + key1 ^ key2);
					seed = mixedSeed;
					if (((int)flags & -~-~-~-~~-~((321555830 ^ key1) + key2)) == 0)
					{
						state = -321445790 - key1 - key2;
					}
				}
				else
				{
					// On later calls the seed stored during initialisation is reused, so every
					// offset is derived from the same value.
					mixedSeed = seed;
				}
				if (state == (key1 ^ 321542462) + key2)
				{
					result = new string(new char[] { (char)(1556959666 + key1 ^ key2), '0', (char)((key1 ^ -321555714) - key2) });
					return result;
				}
				offset = id ^ -1164104577 + key1 + key2 ^ mixedSeed;
				offset ^= (-1638212101 ^ key1) - key2;
				// Each id maps straight to a byte position in the resource, so entries are read by
				// seeking rather than scanning.
				reader.GetBaseStream().Position = offset;
				if (sharedKey != null)
				{
					stringKey = sharedKey;
				}
				else
				{
					// A keyLength of -1 means each entry stores its own key length, masked with
					// its offset.
					short entryKeyLength = keyLength == -1 ? (short)(reader.ReadInt16() ^ key1 + 321480101 + key2 ^ offset) : keyLength;
					if (entryKeyLength == 0)
					{
						stringKey = null;
					}
					else
					{
						stringKey = reader.ReadBytes(entryKeyLength);
						// Per-entry key bytes are unmasked with the seed taken one byte at a time,
						// cycling through bytes 0 to 3 of the int.
						for (int i = 0; i != stringKey.Length; i++)
						{
							stringKey[i] ^= (byte)(seed >> ((3 & i) << 3));
						}
					}
				}
				length = reader.ReadInt32() ^ offset ^ -~~-(-~-~~(1791034685 - key1 - key2)) ^ mixedSeed;
				// This marker length means the entry holds no text. Its four bytes give another
				// id, and the loop restarts with that id.
				if (length == (key1 ^ 321555832 ^ key2))
				{
					byte[] redirect = reader.ReadBytes(4);
					id = -1791034684 + key1 + key2 ^ mixedSeed;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					redirected = true;
					continue;
				}
				stateBase = key1 ^ -322045440 ^ key2;
				savedState = state;
				lengthMarker = savedState - 12;
				// Before masking, the length field also carries the flag bits tested after the
				// loop. headerFlags keeps the unmasked value for that.
				headerFlags = length;
				length &= -1288524155 - key1 + key2;
				// When the resource ends early, ReadBytes returns a shorter array instead of
				// throwing, so data.Length can fall below length.
				data = reader.ReadBytes(length);
				keyToken = publicKeyToken;
			}
			break;
		}
		bool asciiText = (headerFlags & (key1 + -1664265862 ^ key2)) != 0;
		bool compressed = (headerFlags & 1825993896 - key1 - key2) != 0;
		bool noCache = (headerFlags & key1 + 858360664 + key2) != 0;
		// stringKey[0] through stringKey[2] are read with no null or length check. Every entry
		// that reaches this point therefore needs a key of at least three bytes.
		byte xorKey = stringKey[1];
		int dataLength = data.Length;
		byte previous = (byte)(dataLength + 11 ^ 7 + xorKey);
		uint generator = (stringKey[0] | (uint)stringKey[2] << 8) + ((uint)previous << 3);
		ushort keyStream = 0;
		// Each generator step yields 16 bits that cover two bytes, low byte first, which is why
		// the generator only advances on even indexes. The previous ciphertext byte is also
		// chained into each output byte, so bytes have to be decoded in order.
		for (int i = 0; i < dataLength; i++)
		{
			if ((1 & i) == 0)
			{
				generator = generator * (uint)(-321275739 - key1 - key2) + (uint)((key1 ^ 324020773) + key2);
				keyStream = (ushort)(generator >> 16);
			}
			byte streamByte = (byte)keyStream;
			keyStream >>= 8;
			byte encrypted = data[i];
			data[i] = (byte)(encrypted ^ xorKey ^ previous + 3 ^ streamByte);
			previous = encrypted;
		}
		// The second pass XORs in the assembly's public key token, cycling through its 8 bytes,
		// with each byte rotated left by 3.
		if (keyToken != null != !(savedState == stateBase))
		{
			for (int i = 0; i < length; i++)
			{
				byte tokenByte = keyToken[i & 7];
				tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
				data[i] = (byte)(data[i] ^ tokenByte);
			}
		}
		int outputLength;
		byte[] output;
		if (!compressed)
		{
			outputLength = length;
			output = data;
		}
		else
		{
			// A compressed payload starts with its decompressed size, stored in a shuffled byte
			// order. Decompression starts after those 4 bytes.
			outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
			output = new byte[outputLength];
			Decompress(data, 4, output);
		}
		// ASCII entries widen each byte to one char. All other entries are read as UTF-16LE, so
		// their byte count must be even.
		if (asciiText && lengthMarker == stateBase - 12)
		{
			char[] chars = new char[outputLength];
			for (int i = 0; i < outputLength; i++)
			{
				chars[i] = (char)output[i];
			}
			result = new string(chars);
		}
		else
		{
			result = Encoding.Unicode.GetString(output, 0, output.Length);
		}
		// The state recorded when the entry was read decides whether this check passes. When it
		// fails, the result is replaced with a number formatted from the length and id.
		lengthMarker += 1556959737 + key1 - key2 + (3 & lengthMarker) << 5;
		if (lengthMarker != stateBase - 12 + ((key1 ^ 321555705) + key2 + (stateBase - 12 & 3) << 5))
		{
			int number = length + id ^ -320553184 - key1 - key2 ^ lengthMarker & (-321554549 ^ key1 ^ key2);
			builder = new StringBuilder();
			chunk = key1 + 321489840 + key2;
			builder.Append((char)(byte)chunk);
			result = number.ToString(builder.ToString());
		}
		// Strings from redirects and entries with the no-cache flag still decode, but nothing is
		// stored for them. Cached strings are interned so equal ids share one instance.
		if (!noCache & cacheResult)
		{
			result = string.Intern(result);
			cache[id] = result;
			// After a fixed number of cached strings the resource stream and keys are released.
			// Any later cache miss then goes through initialisation again.
			if (cache.Count == -321489441 - key1 - key2)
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
	/// GetName can throw in some load contexts. Parsing FullName gives an equivalent name without
	/// the reflection lookup.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly) {
		try
		{
			AssemblyName name = assembly.GetName();
			return name;
		}
		catch
		{
			AssemblyName fallbackName = new AssemblyName(assembly.FullName);
			return fallbackName;
		}
	}

	/// <summary>
	/// An empty token, as in an unsigned assembly, is turned into null so the token XOR pass treats
	/// it the same as no token.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName) {
		byte[] token = assemblyName.GetPublicKeyToken();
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
	/// This is an LZ-style decoder. Each control byte supplies 8 flags, lowest bit first: a clear
	/// bit copies one literal byte, a set bit copies a back-reference. controlBit starts at 128 so
	/// the first shift reaches 256 and forces a control byte to be read.
	/// </summary>
	private static void Decompress(byte[] source, int sourceIndex, byte[] destination) {
		int destinationIndex = 0, controlBit, copyIndex, controlByte = 0;
		controlBit = 128;
		int destinationLength = destination.Length;
		while (destinationIndex < destinationLength)
		{
			if ((controlBit = controlBit << 1) == 256)
			{
				controlBit = 1;
				controlByte = source[sourceIndex++];
			}
			if (0 != (controlByte & controlBit))
			{
				// A back-reference is two bytes. The top 6 bits give count+3 (3 to 66) and the low
				// 10 bits give the distance (0 to 1023). For example, bytes 0x0C 0x05 copy 6 bytes
				// starting 5 back.
				int count = (source[sourceIndex] >> 2) + 3, distance = (source[sourceIndex] << 8 | source[sourceIndex + 1]) & 1023;
				sourceIndex += 2;
				copyIndex = destinationIndex - distance;
				// A reference pointing before the start of the output stops decoding, and the rest
				// of the destination stays zero.
				if (copyIndex < 0)
				{
					return;
				}
				// The copy goes byte by byte, so a distance smaller than count repeats the bytes
				// just written. The copy never runs past the destination's end.
				while ((count = count - 1) >= 0 && destinationIndex < destinationLength)
				{
					destination[destinationIndex++] = destination[copyIndex++];
				}
			}
			else
			{
				destination[destinationIndex++] = source[sourceIndex++];
			}
		}
	}

	private sealed class BinaryStreamReader
	{
		private System.IO.Stream stream;
		private byte[] buffer;

		public BinaryStreamReader(System.IO.Stream stream) {
			this.stream = stream;
			buffer = new byte[4];
		}

		public System.IO.Stream GetBaseStream() {
			return stream;
		}

		public short ReadInt16() {
			FillBuffer(2);
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32() {
			FillBuffer(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private static void ThrowEndOfStream() {
			throw new System.IO.EndOfStreamException();
		}

		/// <summary>
		/// Reads loop until the requested count is filled, because Stream.Read may return fewer
		/// bytes. The stream ending first throws EndOfStreamException.
		/// </summary>
		private void FillBuffer(int count) {
			int position = 0, read = 0;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
			}
			else
			{
				do
				{
					read = stream.Read(buffer, position, count - position);
					if (read == 0)
					{
						ThrowEndOfStream();
					}
					position = position + read;
				} while (position < count);
			}
		}

		public void CloseStream() {
			System.IO.Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count) {
			if (count < 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}
			byte[] bytes = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(bytes, total, count);
				if (read == 0)
				{
					break;
				}
				total = total + read;
				count = count - read;
			} while (count > 0);
			if (total != bytes.Length)
			{
				byte[] trimmed = new byte[total];
				System.Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
				bytes = trimmed;
			}
			return bytes;
		}
	}
}
#endif
internal sealed class CalculationsStore
{
	private readonly string directory;

	private readonly ISettingsStorage<System.Collections.Generic.List<Calculation>> storage = new SynchronizedSettingsFileStorage<System.Collections.Generic.List<Calculation>>(new SettingsFileStorage<System.Collections.Generic.List<Calculation>>(), StringDecoder.GetString(67863706));

	public CalculationsStore(string directory) {
		this.directory = directory;
	}

	/// <summary>
	/// Each fallback uses the built-in defaults, in this order: file missing, file unreadable,
	/// rules inconsistent, conditions failing preparation. Only the missing-file case writes the
	/// defaults back to disk, so a broken file stays as it is for inspection.
	/// </summary>
	public System.Collections.Generic.IEnumerable<Calculation> LoadCalculations() {
		System.Collections.Generic.List<Calculation> calculations;
		string path = Path.Combine(directory, StringDecoder.GetString(67863899));
		if (!File.Exists(path))
		{
			Trace.TraceInformation(StringDecoder.GetString(67863869) + path + StringDecoder.GetString(67863817));
			calculations = CreateDefaultCalculations();
			SaveCalculations(calculations);
		}
		else if (!storage.TryLoad(path, out calculations))
		{
			Trace.TraceWarning(StringDecoder.GetString(67864001) + path + StringDecoder.GetString(67863991));
			calculations = CreateDefaultCalculations();
		}
		else if (!CalculationServices.CheckCalculationsConsistency(calculations))
		{
			Trace.TraceWarning(StringDecoder.GetString(67863140));
			calculations = CreateDefaultCalculations();
		}
		else if (!CalculationServices.CheckAndPrepareConditions(calculations))
		{
			Trace.TraceWarning(StringDecoder.GetString(67863093));
			calculations = CreateDefaultCalculations();
		}
		return calculations;
	}

	/// <summary>
	/// Conditions are prepared here too, so defaults come out in the same prepared state as rules
	/// loaded from disk.
	/// </summary>
	public static System.Collections.Generic.List<Calculation> CreateDefaultCalculations() {
		System.Collections.Generic.List<Calculation> calculations = new DefaultCalculationsProvider().GetCalculations().ToList();
		bool prepared = CalculationServices.CheckAndPrepareConditions(calculations);
		return calculations;
	}

	private void SaveCalculations(System.Collections.Generic.List<Calculation> calculations) {
		string path = Path.Combine(directory, StringDecoder.GetString(67863899));
		storage.Save(path, calculations);
	}
}
internal sealed class SchemeDefinition
{
	private readonly System.Collections.Generic.List<string> propertyNames = new();
	private readonly System.Collections.Generic.List<Ellavan.ADA.SitServiceWorkflow.ObjectIndex> indexes = new();
	private readonly System.Collections.Generic.Dictionary<string, string> aliases = new();
	/// <summary>
	/// Alias entries are copied one by one into this object's own dictionary, so later changes to
	/// the caller's dictionary do not reach it.
	/// </summary>
	public SchemeDefinition(System.Collections.Generic.IEnumerable<string> propertyNames, System.Collections.Generic.IEnumerable<Ellavan.ADA.SitServiceWorkflow.ObjectIndex> indexes, System.Collections.Generic.Dictionary<string, string> aliases)
	{
		this.propertyNames.AddRange(propertyNames);
		this.indexes.AddRange(indexes);
		Ellavan.ADA.Common.CollectionsExtensions.ForEach<System.Collections.Generic.KeyValuePair<string, string>>(aliases, (System.Action<System.Collections.Generic.KeyValuePair<string, string>>)((System.Collections.Generic.KeyValuePair<string, string> alias) =>
		{
			GetAliases()[alias.Key] = alias.Value;
		}));
	}
	public System.Collections.Generic.IEnumerable<string> GetPropertyNames()
	{
		return propertyNames;
	}
	public System.Collections.Generic.IEnumerable<Ellavan.ADA.SitServiceWorkflow.ObjectIndex> GetIndexes()
	{
		return indexes;
	}
	public System.Collections.Generic.Dictionary<string, string> GetAliases()
	{
		return aliases;
	}
}
internal sealed class SchemeDefaults
{
	private static readonly System.Collections.Generic.Dictionary<string, string> defaultAliases = new()
	{
		{ StringDecoder.GetString(67864771), StringDecoder.GetString(67867945) },
		{ StringDecoder.GetString(67864723), StringDecoder.GetString(67868281) },
		{ StringDecoder.GetString(67864718), StringDecoder.GetString(67868159) },
		{ StringDecoder.GetString(67864786), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67865721), StringDecoder.GetString(67868070) },
		{ StringDecoder.GetString(67865494), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67864125), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67865808), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67868209), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67864941), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67864581), StringDecoder.GetString(67868173) },
		{ StringDecoder.GetString(67866272), StringDecoder.GetString(67868070) },
		{ StringDecoder.GetString(67868072), StringDecoder.GetString(67868090) },
		{ StringDecoder.GetString(67868043), StringDecoder.GetString(67868090) },
		{ StringDecoder.GetString(67865702), StringDecoder.GetString(67868090) }
	};
	private static readonly System.Collections.Generic.List<string> excludedProperties = new()
	{
		StringDecoder.GetString(67868059),
		StringDecoder.GetString(67864110),
		StringDecoder.GetString(67867263),
		StringDecoder.GetString(67867217),
		StringDecoder.GetString(67864073)
	};
	private static readonly System.Collections.Generic.List<Ellavan.ADA.SitServiceWorkflow.ObjectIndex> defaultIndexes = new()
	{
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67864786)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67864941)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67866272)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67864771)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67864723)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67864718)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67865494)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867174)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867198)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867144)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867365)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867381)
			}),
			Unique = false
		},
		new Ellavan.ADA.SitServiceWorkflow.ObjectIndex()
		{
			Properties = new System.Collections.Generic.List<string>(new string[]
			{
				StringDecoder.GetString(67867388)
			}),
			Unique = false
		}
	};
	private static readonly System.Collections.Generic.List<string> inObjectProperties = new()
	{
		StringDecoder.GetString(67867174),
		StringDecoder.GetString(67867343),
		StringDecoder.GetString(67867198),
		StringDecoder.GetString(67867144),
		StringDecoder.GetString(67867354),
		StringDecoder.GetString(67867313),
		StringDecoder.GetString(67867278),
		StringDecoder.GetString(67867365),
		StringDecoder.GetString(67867381),
		StringDecoder.GetString(67867288),
		StringDecoder.GetString(67867509),
		StringDecoder.GetString(67867460),
		StringDecoder.GetString(67867388),
		StringDecoder.GetString(67867431),
		StringDecoder.GetString(67867453),
		StringDecoder.GetString(67867393),
		StringDecoder.GetString(67867412),
		StringDecoder.GetString(67867423),
		StringDecoder.GetString(67867623),
		StringDecoder.GetString(67867626),
		StringDecoder.GetString(67867590),
		StringDecoder.GetString(67867601),
		StringDecoder.GetString(67867608),
		StringDecoder.GetString(67867577),
		StringDecoder.GetString(67867540),
		StringDecoder.GetString(67866726),
		StringDecoder.GetString(67866205),
		StringDecoder.GetString(67866749)
	};
	/// <summary>
	/// Excluded properties are added before in-object ones, so they come first in the scheme's
	/// property order. The default index list is appended after the properties.
	/// </summary>
	public static Ellavan.ADA.SitServiceWorkflow.ObjectScheme BuildScheme() {
		string propertyName = default;
		System.Collections.Generic.List<Ellavan.ADA.SitServiceWorkflow.ObjectProperty> properties = new();
		foreach (string excluded in GetExcludedProperties())
		{
			properties.Add(new Ellavan.ADA.SitServiceWorkflow.ObjectProperty(propertyName = excluded, Ellavan.ADA.SitServiceWorkflow.SchemeType.Excluded, null));
		}
		foreach (string inObject in GetInObjectProperties())
		{
			properties.Add(new Ellavan.ADA.SitServiceWorkflow.ObjectProperty(inObject, Ellavan.ADA.SitServiceWorkflow.SchemeType.InObject, null));
		}
		Ellavan.ADA.SitServiceWorkflow.ObjectScheme scheme = new();
		scheme.Properties.AddRange(properties);
		scheme.Indexes.AddRange(GetDefaultIndexes());
		return scheme;
	}
	/// <summary>
	/// These getters return the shared static collections themselves. Anything a caller changes
	/// through them also changes the defaults used by every later BuildScheme call.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, string> GetDefaultAliases() {
		return defaultAliases;
	}
	public static System.Collections.Generic.List<string> GetExcludedProperties() {
		return excludedProperties;
	}
	public static System.Collections.Generic.List<Ellavan.ADA.SitServiceWorkflow.ObjectIndex> GetDefaultIndexes() {
		return defaultIndexes;
	}
	public static System.Collections.Generic.List<string> GetInObjectProperties() {
		return inObjectProperties;
	}
}
internal sealed class UploadSettingsStore
{
	private string settingsPath;
	/// <summary>
	/// This storage keeps a backup copy of the settings file, which TryLoad can use when the main
	/// file cannot be loaded.
	/// </summary>
	private readonly ISettingsStorage<DraUploadingSettings> storage = new SettingsFileBackupStorage<DraUploadingSettings>();
	public UploadSettingsStore(string directory) {
		SetSettingsPath(Path.Combine(directory, StringDecoder.GetString(67865421)));
	}
	public string GetSettingsPath() {
		return settingsPath;
	}
	private void SetSettingsPath(string path) {
		settingsPath = path;
	}
	/// <summary>
	/// A false return means no usable settings; settings is only meaningful when the method returns
	/// true.
	/// </summary>
	public bool TryLoadSettings(out DraUploadingSettings settings) {
		ISettingsStorage<DraUploadingSettings> settingsStorage = storage;
		string path = GetSettingsPath();
		bool loaded = settingsStorage.TryLoad(path, out settings);
		return loaded;
	}
	public void SaveSettings(DraUploadingSettings settings) {
		ISettingsStorage<DraUploadingSettings> settingsStorage = storage;
		string path = GetSettingsPath();
		settingsStorage.Save(path, settings);
	}
}
