/*
 * Turns integer tokens into strings read from an embedded resource. LookupString first checks a
 * shared ConcurrentDictionary. On a miss, DecodeString opens the resource under a lock, reads a
 * key header and derives a stream key. It then seeks to the entry the token selects and unmasks
 * its bytes, optionally applying a mask from the public key token. It may also decompress them
 * before building an ASCII or UTF-16 string. The static constructor and the reader setup both
 * inspect the call stack and fold the result into state values that steer later decoding. When the
 * cache reaches 55 entries, the reader and keys are released.
 */
using System.Reflection;
using System.Collections.Concurrent;
using System;
using System.IO.Compression;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static partial class ResourceStringDecoder
{
	/// <summary>
	/// Minimal little-endian reader over the resource stream. Its 4-byte buffer holds the bytes of
	/// the most recent Int16 or Int32 read.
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
			// Little-endian: the bytes 0x34 then 0x12 give 0x1234.
			return (short)((int)buffer[0] | ((int)buffer[1] << 8));
		}

		public int ReadInt32()
		{
			FillBuffer(4);
			return (int)buffer[0] | ((int)buffer[1] << 8) | ((int)buffer[2] << 16) | ((int)buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than requested. A zero-byte read before
		/// the count is reached raises EndOfStreamException.
		/// </summary>
		private void FillBuffer(int bufferUnitSize)
		{
			int num = 0;
			int num2;
			if (bufferUnitSize == 1)
			{
				num2 = stream.ReadByte();
				if (num2 == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)num2;
				return;
			}
			do
			{
				num2 = stream.Read(buffer, num, bufferUnitSize - num);
				if (num2 == 0)
				{
					ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < bufferUnitSize);
		}

		/// <summary>
		/// The field is cleared before the stream is closed, so any later read on this reader
		/// throws NullReferenceException.
		/// </summary>
		public void ReleaseStream()
		{
			Stream stream = this.stream;
			this.stream = null;
			stream?.Close();
			buffer = null;
		}

		/// <summary>
		/// Unlike FillBuffer, running short does not throw. Reading stops at the first zero-byte
		/// read and the array is trimmed to what arrived; for example, asking for 10 bytes with 6
		/// left yields 6 bytes.
		/// </summary>
		public byte[] ReadBytes(int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[length];
			int num = 0;
			while (true)
			{
				int num2 = stream.Read(array, num, length);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				length -= num2;
				if (length <= 0)
				{
					break;
				}
			}
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}

	/// <summary>
	/// Public key token of the assembly, or null when the assembly has none. When set, it supplies
	/// the 8-byte extra mask in DecodeString.
	/// </summary>
	private static byte[] publicKeyToken;

	/// <summary>
	/// Key bytes read once from the resource header and used for every entry. When null, each entry
	/// gets its key from keyLength or from its own length field.
	/// </summary>
	private static byte[] sharedKey;

	/// <summary>
	/// Collects values from the stack check during reader setup. DecodeString compares it with
	/// fixed values to choose between normal decoding, a fixed short result and a numeric fallback.
	/// </summary>
	private static int state;

	/// <summary>
	/// Set by the static constructor, folded into the stream key on the first setup, then zeroed.
	/// </summary>
	private static int initState;

	/// <summary>
	/// Token-to-string cache. It is also the lock object for reader setup, entry reads and release.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// Derived during reader setup and reused for every entry while the reader stays open. It
	/// shifts entry offsets and masks key bytes.
	/// </summary>
	private static int streamKey;

	/// <summary>
	/// Bits recording how the static constructor classified its caller. If none of the bits tested
	/// during setup is set, state is overwritten with a fixed value.
	/// </summary>
	private static CallerFlags callerFlags;

	/// <summary>
	/// Key length taken from the header when there is no shared key. A value of -1 means each entry
	/// stores its own length.
	/// </summary>
	private static short keyLength;

	/// <summary>
	/// Open resource reader. It is null before first use and again after the release at 55 cached
	/// entries.
	/// </summary>
	private static ResourceStreamReader reader;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStringDecoder()
	{
		int seed = 1207924663;
		int mask = seed ^ -1778576929;
		cache = new ConcurrentDictionary<int, string>();
		int num2 = 2;
		StackTrace stackTrace = new StackTrace(num2, false);
		num2 -= 2;
		StackFrame frame = stackTrace.GetFrame(num2);
		int num3 = num2;
		// When the trace that skips two frames has no frame 0, a full trace is used instead, and
		// its frame 1 is examined.
		if (frame == null)
		{
			stackTrace = new StackTrace();
			num3 = 1;
			frame = stackTrace.GetFrame(num3);
		}
		int num4 = (1435106242 + seed + mask) ^ ~((-146256709 + seed ^ mask) + 1);
		MethodBase methodBase = frame?.GetMethod();
		if (frame != null)
		{
			num4 ^= ~((seed ^ 1555885601) + mask + 1);
		}
		Type declaringType = methodBase?.DeclaringType;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			num4 ^= 436330822 - seed - mask + num2;
			callerFlags |= CallerFlags.ReflectionCaller;
		}
		else if (declaringType == (Type)null)
		{
			// A frame with no declaring type counts as known only when IsTrustedCaller finds a
			// matching assembly further up the stack.
			if (IsTrustedCaller(stackTrace, num3))
			{
				num4 ^= ~(seed + -436354054 + mask + 2) - num2;
				callerFlags |= CallerFlags.KnownCaller;
			}
			else
			{
				num4 ^= 2 - ((-1778474493 ^ seed) - mask);
				callerFlags |= CallerFlags.UnknownCaller;
			}
		}
		else
		{
			num4 ^= ~(1979495272 - seed + mask + 2) - num2;
			callerFlags |= CallerFlags.KnownCaller;
		}
		initState += num4;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string LookupString(int token)
	{
		ConcurrentDictionary<int, string> obj = cache;
		if (obj.TryGetValue(token, out string value))
		{
			string result = value;
			return result;
		}
		string result2 = DecodeString(token, true);
		return result2;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string DecodeString(int token, bool cacheResult)
	{
		int seed = -602393175;
		int mask = -1338868360 ^ seed;
		string text;
		int num;
		byte[] keyBytes;
		int header;
		int length;
		byte[] data;
		byte[] tokenKey;
		int savedState;
		int expectedState;
		int stateMarker;
		bool isFirstPass = true;
		while (true)
		{
			if (!isFirstPass && cache.TryGetValue(token, out text))
			{
				return text;
			}
			isFirstPass = false;
			lock (cache)
			{
				// The first miss, or the first miss after a release, opens the resource and reads
				// its header.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state |= 1213927676 - seed - mask;
					// The manifest resource name is built from integer constants, two characters
					// per value.
					StringBuilder stringBuilder = new StringBuilder();
					int value = seed + -674848369 + mask;
					stringBuilder.Append((char)value).Append((char)(value >> 16));
					value = 1749851776 - seed - mask;
					stringBuilder.Append((char)value).Append((char)(value >> 16));
					value = seed + -675372662 + mask;
					stringBuilder.Append((char)(value >> 16)).Append((char)value);
					value = 675782265 - seed ^ mask;
					stringBuilder.Append((char)value).Append((char)(value >> 16));
					value = (1345478005 ^ seed) - mask;
					stringBuilder.Append((char)(value >> 16)).Append((char)value);
					value = 674799231 - seed ^ mask;
					stringBuilder.Append((char)value).Append((char)(value >> 16));
					value = (1344953726 ^ seed) - mask;
					stringBuilder.Append((char)(value >> 16)).Append((char)value);
					// GetManifestResourceStream returns null when no resource has that name. The
					// reader would then throw NullReferenceException on its first read.
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(stringBuilder.ToString());
					// Repeats the stack inspection of the constructor, this time folding each
					// outcome into state. A RuntimeMethodHandle frame, or a frame with no
					// declaring type that IsTrustedCaller rejects, leaves isSuspicious true.
					int num2 = 2;
					StackTrace stackTrace = new StackTrace(num2, false);
					state ^= (1212319552 - seed ^ mask) | num2;
					num2 -= 2;
					StackFrame frame = stackTrace.GetFrame(num2);
					int num3 = num2;
					if (frame == null)
					{
						stackTrace = new StackTrace();
						num3 = 1;
						frame = stackTrace.GetFrame(num3);
					}
					MethodBase methodBase = frame?.GetMethod();
					state ^= num2 + ((1338868230 ^ seed) + mask);
					Type declaringType = methodBase?.DeclaringType;
					if (frame == null)
					{
						state ^= seed + -1877644325 - mask;
					}
					bool isSuspicious = declaringType == typeof(RuntimeMethodHandle);
					state ^= 1212317210 - seed ^ mask;
					if (!isSuspicious)
					{
						isSuspicious = declaringType == (Type)null;
						if (isSuspicious)
						{
							if (IsTrustedCaller(stackTrace, num3))
							{
								isSuspicious = false;
							}
							else
							{
								state ^= (seed ^ -1338665779) - mask;
							}
						}
					}
					// stackTrace is always non-null here, so this bit flip happens exactly when
					// isSuspicious is true.
					if (isSuspicious == (stackTrace != null))
					{
						state = 32 ^ state;
					}
					state ^= (seed + -1212310804 + mask) | (1 + num2);
					reader = new ResourceStreamReader(manifestResourceStream);
					// Once unmasked, the first Int16 chooses the key mode. Zero means a second
					// Int16 gives keyLength. Any other value n means the next n bytes are the
					// shared key, and a negative n makes ReadBytes throw.
					short num5 = (short)(reader.ReadInt16() ^ (short)(1 - ((-1338892043 ^ seed) - mask)));
					if (num5 == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(1 - (1877875494 - seed + mask)));
					}
					else
					{
						sharedKey = reader.ReadBytes(num5);
					}
					// An assembly without a public key token yields null, which changes whether
					// the extra mask step runs.
					AssemblyName publicAssemblyName = GetAssemblyName(executingAssembly);
					publicKeyToken = GetPublicKeyToken(publicAssemblyName);
					// The stream key mixes initState, a TickSource value and the result of
					// iterating a SequenceSource seeded from sequenceValue. initState is zeroed so
					// that it is counted only once.
					num = initState;
					num ^= -1334043934 + seed - mask;
					initState = 0;
					long num6 = TickSource.bk();
					num ^= (int)num6;
					num ^= -2093045357 - seed + mask;
					num ^= -1459093948 + seed - mask;
					int sequenceValue = 134354244 ^ seed ^ mask ^ num;
					int step = seed + -1212317189 + mask;
					c.SequenceSource val = new c.SequenceSource((-1338868378 ^ seed) - mask);
					val.bf = sequenceValue;
					IGenericEnumerator<int> enumerator = ((IGenericEnumerable<int>)val).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							int current = enumerator.Current();
							sequenceValue ^= current - step;
							step -= (sequenceValue + 3) >> 8;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
					num ^= 1 - (seed ^ 1274201396 ^ mask);
					num += sequenceValue * (-1212312013 + seed + mask) % (1240058983 - seed - mask);
					state = (state & (2146298954 - seed + mask)) ^ ((seed ^ -1338878212) - mask);
					streamKey = num;
					// When none of the masked bits is set in callerFlags, state is replaced with a
					// fixed value, discarding everything accumulated above.
					if (((int)callerFlags & -(seed + -1212317322 + mask)) == 0)
					{
						state = seed ^ -1338845502 ^ mask;
					}
				}
				else
				{
					num = streamKey;
				}
				// One particular state value makes every miss return a fixed three-character
				// string, without reading the resource or touching the cache.
				if (state == 1877907602 - seed + mask)
				{
					char[] chars = new char[3];
					chars[0] = (char)(seed + -1877863552 - mask);
					chars[1] = '0';
					chars[2] = (char)((seed ^ 1338868270) + mask);
					text = new string(chars);
					return text;
				}
				// The token, XORed with constants and the stream key, gives the byte offset of the
				// entry in the resource.
				int num13 = token ^ (1308924698 - seed ^ mask) ^ num;
				num13 ^= -1046578045 + seed - mask;
				reader.GetBaseStream().Position = num13;
				// Key choice: the shared key when present. Otherwise a length is read per entry
				// when keyLength is -1, or keyLength itself is used. That many key bytes are then
				// read and masked with the bytes of streamKey in turn. A length of zero leaves
				// keyBytes null.
				if (sharedKey != null)
				{
					keyBytes = sharedKey;
				}
				else
				{
					short num14;
					if (keyLength == -1)
					{
						num14 = (short)(reader.ReadInt16() ^ (seed ^ 1338895982) + mask ^ num13);
					}
					else
					{
						num14 = keyLength;
					}
					if (num14 == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = reader.ReadBytes(num14);
						for (int i = 0; i != keyBytes.Length; i++)
						{
							// Byte i uses the streamKey byte at shift (i&3)<<3; for example, i=5
							// gives shift 8, the second-lowest byte.
							keyBytes[i] ^= (byte)(streamKey >> ((i & 3) << 3));
						}
					}
				}
				// Once unmasked, the header either marks a redirect or carries the data length
				// plus the ASCII, compressed and no-cache flags, each taken out with its own mask.
				header = reader.ReadInt32() ^ num13 ^ (1 - (seed + -1982517470 - mask)) ^ num;
				// Redirect: the next four bytes, with bytes 0, 1, 2 and 3 placed at bit shifts 8,
				// 24, 0 and 16 and XORed with a negated derived value, become the token for the
				// next pass.
				if (header == 1877863638 - seed + mask)
				{
					byte[] array2 = reader.ReadBytes(4);
					token = (seed ^ -1367402127) - mask ^ num;
					token = (array2[2] | (array2[3] << 16) | (array2[0] << 8) | (array2[1] << 24)) ^ -token;
					continue;
				}
				// State is captured while still under the lock. A match with expectedState later
				// selects the ASCII path and decides whether the token mask runs.
				expectedState = 1879471454 - seed + mask;
				savedState = state;
				stateMarker = savedState - 12;
				length = header & (-1609428185 + seed - mask);
				data = reader.ReadBytes(length);
				tokenKey = publicKeyToken;
			}
			break;
		}
		bool isAscii = (header & ((seed ^ 265126534) + mask)) != 0;
		bool isCompressed = (header & (-935166342 - seed - mask)) != 0;
		bool skipCache = (header & ((1880232744 + seed) ^ mask)) != 0;
		byte b = keyBytes[1];
		int value2 = data.Length;
		byte b2 = (byte)((value2 + 11) ^ (b + 7));
		uint num21 = (uint)((keyBytes[0] | (keyBytes[2] << 8)) + (b2 << 3));
		ushort num22 = 0;
		// Byte unmasking: a 32-bit linear congruential generator, seeded from key bytes 0 and 2
		// and the data length, advances on even indexes. Its top 16 bits serve two bytes; if they
		// are 0xABCD, byte j uses 0xCD and byte j+1 uses 0xAB. Each output byte also mixes in key
		// byte 1 and the previous input byte.
		for (int j = 0; j < value2; j++)
		{
			if ((j & 1) == 0)
			{
				num21 = num21 * (uint)(1878077653 - seed + mask) + (uint)(seed ^ -1340808261 ^ mask);
				num22 = (ushort)(num21 >> 16);
			}
			byte b3 = (byte)num22;
			num22 >>= 8;
			byte b4 = data[j];
			data[j] = (byte)(b4 ^ b ^ (3 + b2) ^ b3);
			// b2 keeps the masked input byte, not the decoded one, so every byte depends on the
			// raw byte before it.
			b2 = b4;
		}
		// Runs when exactly one of these holds: a token exists, or the saved state differs from
		// expectedState. With a token and the expected state, it runs. With no token, it runs only
		// if the state differs.
		if ((tokenKey != null) != (savedState != expectedState))
		{
			for (int k = 0; k < length; k++)
			{
				byte b5 = tokenKey[k & 7];
				// Each token byte is rotated left by 3 (for example, 0x81 becomes 0x0C), and the
				// token repeats every 8 bytes.
				b5 = (byte)((b5 << 3) | (b5 >> 5));
				data[k] = (byte)(data[k] ^ b5);
			}
		}
		int num23;
		byte[] array9;
		// Compressed data begins with a 4-byte output size whose bytes, from most to least
		// significant, sit at positions 1, 0, 3 and 2. The compressed stream follows.
		if (isCompressed)
		{
			num23 = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
			array9 = new byte[num23];
			Decompress(data, 4, array9);
		}
		else
		{
			array9 = data;
			num23 = length;
		}
		// The ASCII path widens each byte to a char and is taken only while stateMarker still
		// matches. Otherwise the bytes are read as UTF-16 little-endian.
		if (isAscii && stateMarker == expectedState - 12)
		{
			char[] array10 = new char[num23];
			for (int l = 0; l < num23; l++)
			{
				array10[l] = (char)array9[l];
			}
			text = new string(array10);
		}
		else
		{
			text = Encoding.Unicode.GetString(array9, 0, array9.Length);
		}
		stateMarker += (seed + -1212317179 + mask + (3 & stateMarker)) << 5;
		// stateMarker is mixed once more and compared with the same mix applied to expectedState -
		// 12. On a mismatch, the decoded text is replaced by a number formatted from the token and
		// the length.
		if (stateMarker != expectedState - 12 + ((((1212317271 - seed) ^ mask) + ((expectedState - 12) & 3)) << 5))
		{
			int arg = (token + length) ^ ((1341928462 ^ seed) + mask) ^ (stateMarker & ((1212318597 - seed) ^ mask));
			StringBuilder formatBuilder = new StringBuilder();
			formatBuilder.Append((char)(byte)(seed + -1877863552 - mask));
			text = arg.ToString(formatBuilder.ToString());
		}
		// Entries flagged no-cache, and calls with cacheResult false, are returned without
		// interning or caching.
		if (!skipCache & cacheResult)
		{
			text = string.Intern(text);
			cache[token] = text;
			// The test is for exactly 55, so the release happens once, when the 55th entry is
			// stored. The next miss reopens the resource and recomputes the stream key.
			if (cache.Count == 55)
			{
				lock (cache)
				{
					reader.ReleaseStream();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
		}
		return text;
	}

	/// <summary>
	/// Falls back to parsing FullName if GetName throws.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly asm)
	{
		try
		{
			AssemblyName name = asm.GetName();
			return name;
		}
		catch
		{
			AssemblyName result = new AssemblyName(asm.FullName);
			return result;
		}
	}

	/// <summary>
	/// An empty token is turned into null, so callers only need a null test.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName an)
	{
		byte[] publicKeyToken = an.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace stackTrace, int skipFrames)
	{
		skipFrames += 1;
		StackFrame stackFrame = stackTrace.GetFrame(skipFrames);
		Assembly assembly = stackFrame?.GetMethod()?.DeclaringType?.Assembly;
		if (assembly != (Assembly)null)
		{
			AssemblyName asm = GetAssemblyName(assembly);
			byte[] array = GetPublicKeyToken(asm);
			if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
			{
				return true;
			}
		}
		while (true)
		{
			stackFrame = stackTrace.GetFrame(skipFrames += 1);
			if (stackFrame != null)
			{
				assembly = stackFrame.GetMethod()?.DeclaringType?.Assembly;
				if (!(assembly != (Assembly)null) || !(assembly == typeof(ResourceStringDecoder).Assembly))
				{
					continue;
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Back-reference decoder. Each flag byte governs the next eight items, lowest bit first. A
	/// clear bit copies one literal byte. A set bit reads two bytes: the length is (first byte
	/// &gt;&gt; 2) + 3 and the distance is the low 10 bits, so 0x0C, 0x05 copies 6 bytes from 5
	/// back. Overlapping copies repeat recent output. Decoding stops when the output is full or a
	/// reference points before its start.
	/// </summary>
	private static void Decompress(byte[] input, int offset, byte[] output)
	{
		int num = 0;
		int num2 = 128;
		int num3 = 0;
		int num4 = output.Length;
		while (num < num4)
		{
			if ((num2 = num2 << 1) == 256)
			{
				num2 = 1;
				num3 = input[offset++];
			}
			if ((num2 & num3) != 0)
			{
				int num5 = (input[offset] >> 2) + 3;
				int num6 = ((input[offset] << 8) | input[offset + 1]) & 0x3FF;
				offset += 2;
				int num7 = num - num6;
				if (num7 < 0)
				{
					return;
				}
				while ((num5 = num5 - 1) >= 0 && num < num4)
				{
					output[num++] = output[num7++];
				}
				continue;
			}
			output[num++] = input[offset++];
		}
	}
}
