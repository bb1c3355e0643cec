// The obfuscator's string decoder of Ellavan.WSA.Host (StringResources), moved here whole out of
// b__14_.cs. Not built (csproj Compile Remove): it reads an encrypted embedded resource that is not in
// the tree, and no string is decoded. StringResources.Standin.cs is built in its place (decodes
// nothing).
using global::System;
using global::System.Collections.Concurrent;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Globalization;
using global::System.IO;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.ServiceProcess;
using global::System.Text;
using global::System.Threading;
using global::SCMLib;
using global::SCMLib.ComSec;
using global::SCMLib.LogManagement;

internal static partial class StringResources
{
	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream source)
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
			// Bytes are read in little-endian order: low byte first.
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
		/// A single byte uses ReadByte. Otherwise the loop keeps reading until count bytes arrive,
		/// because Stream.Read may return fewer. A zero read means end of stream and throws, so a
		/// partial value is never returned.
		/// </summary>
		private void Fill(int count)
		{
			int num = 0;
			int num2 = 0;
			if (count == 1)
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
				num2 = stream.Read(buffer, num, count - num);
				if (num2 == 0)
				{
					ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < count);
		}

		/// <summary>
		/// The field is cleared before the stream is closed, so a second Close does nothing.
		/// </summary>
		public void Close()
		{
			Stream current = stream;
			stream = null;
			current?.Close();
			buffer = null;
		}

		/// <summary>
		/// Unlike Fill, a short stream does not throw here. The result is shortened to the bytes
		/// actually read, so callers must not assume the full length.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int num = 0;
			do
			{
				// The third argument is the remaining count. It shrinks after each partial read,
				// together with the advancing offset.
				int num2 = stream.Read(array, num, count);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				count -= num2;
			}
			while (count > 0);
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}

	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	private static int state;

	private static int callerKey;

	private static ConcurrentDictionary<int, string> cache;

	private static int streamKey;

	private static LookupFlags flags;

	private static short keyLength;

	private static ResourceReader reader;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResources()
	{
		int baseValue = -557012121;
		int mixValue = baseValue + 1490109099;
		cache = new ConcurrentDictionary<int, string>();
		int skip = 2;
		StackTrace trace = new StackTrace(skip, false);
		skip -= 2;
		StackFrame frame = trace.GetFrame(skip);
		int frameIndex = skip;
		if (frame == null)
		{
			trace = new StackTrace();
			frameIndex = 1;
			frame = trace.GetFrame(frameIndex);
		}
		int key = ~-(-~~-~-~-~(-976734013 - baseValue + mixValue)) ^ ~-(-~~-~-~(-66346844 + baseValue ^ mixValue));
		MethodBase method = frame != null ? frame.GetMethod() : null;
		if (frame != null)
		{
			key ^= ~-(-~~-~-~-~(-1804288687 - baseValue + mixValue));
		}
		Type declaringType = method != null ? method.DeclaringType : null;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			key ^= baseValue + 1490109906 - mixValue + skip;
			flags |= LookupFlags.RuntimeHandleCaller;
		}
		else if (declaringType == null)
		{
			if (IsTrustedCaller(trace, frameIndex))
			{
				key ^= ~-(-~~-~-~-~(-1490094223 - baseValue ^ mixValue)) - skip;
				flags |= LookupFlags.TrustedCaller;
			}
			else
			{
				key ^= -~-~-~~-~((baseValue ^ 380447326) + mixValue);
				flags |= LookupFlags.UnknownCaller;
			}
		}
		else
		{
			key ^= -~~-~-~-~(-1490094222 - baseValue ^ mixValue) - skip;
			flags |= LookupFlags.TrustedCaller;
		}
		callerKey = key + callerKey;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string DecodeString(int id)
	{
		string value;
		// This is the fast path without the lock. Decode checks the cache again only after
		// following a redirect.
		if (cache.TryGetValue(id, out value))
		{
			return value;
		}
		return Decode(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decode(int id, bool cacheResult)
	{
		int seed = -1765570220;
		int offset = 1113431073 + seed;
		string result = null;
		// A redirect header replaces id and loops. The cache is checked again before the next
		// locked read.
		for (bool redirected = false; ; redirected = true)
		{
			if (redirected && cache.TryGetValue(id, out result))
			{
				return result;
			}
			int key;
			int rawHeader;
			int stateSnapshot;
			int expected;
			int check;
			int length;
			byte[] entryKey;
			byte[] data;
			byte[] token;
			bool lockTaken = false;
			ConcurrentDictionary<int, string> syncRoot = cache;
			try
			{
				// The reader's position and read sequence are shared, so every seek and read
				// happens under the cache lock.
				Monitor.Enter(syncRoot, ref lockTaken);
				// The first call opens the embedded resource and reads its header. Later calls
				// reuse streamKey.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state = state | 1878868299 - seed - offset;
					StringBuilder resourceName = new StringBuilder();
					int chars = -1339985608 + seed + offset;
					resourceName.Append((char)chars).Append((char)(chars >> 16));
					chars = -1880502582 - seed - offset;
					resourceName.Append((char)chars).Append((char)(chars >> 16));
					chars = (-802982975 ^ seed) + offset;
					resourceName.Append((char)(chars >> 16)).Append((char)chars);
					chars = 1650900007 + seed - offset;
					resourceName.Append((char)chars).Append((char)(chars >> 16));
					chars = (-1340247073 ^ seed) + offset;
					resourceName.Append((char)chars);
					Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName.ToString());
					int skip = 2;
					StackTrace trace = new StackTrace(skip, false);
					state ^= 1113436895 + seed ^ offset | skip;
					skip -= 2;
					StackFrame frame = trace.GetFrame(skip);
					int frameIndex = skip;
					if (frame == null)
					{
						trace = new StackTrace();
						frameIndex = 1;
						frame = trace.GetFrame(frameIndex);
					}
					MethodBase method = frame != null ? frame.GetMethod() : null;
					state ^= skip + ((1340255393 ^ seed) - offset);
					Type declaringType = method != null ? method.DeclaringType : null;
					if (frame == null)
					{
						state ^= 1113519218 + seed ^ offset;
					}
					bool suspicious = declaringType == typeof(RuntimeMethodHandle);
					state ^= (1340256065 ^ seed) - offset;
					if (!suspicious)
					{
						suspicious = declaringType == null;
						if (suspicious)
						{
							if (IsTrustedCaller(trace, frameIndex))
							{
								suspicious = false;
							}
							else
							{
								state ^= 1113519250 + seed ^ offset;
							}
						}
					}
					if (suspicious == (trace != null))
					{
						state ^= 32;
					}
					state ^= (-1340245339 ^ seed) + offset | 1 + skip;
					reader = new ResourceReader(resourceStream);
					short headerLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-~-~-~(seed + 1113451000 - offset)));
					// A zero header length means each entry carries its own key: it is either a
					// fixed keyLength, or -1 for a length stored per entry. A nonzero length means
					// one sharedKey for all entries.
					if (headerLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~-~-~~-~((seed ^ -1340216822) + offset)));
					}
					else
					{
						sharedKey = reader.ReadBytes(headerLength);
					}
					AssemblyName assemblyName = GetAssemblyName(executingAssembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					key = callerKey;
					key ^= -1878086621 - seed ^ offset;
					callerKey = 0;
					long ticks = TickSource.GetTimestamp();
					key ^= (int)(uint)ticks;
					key ^= -1553199630 + seed + offset;
					key ^= seed ^ 1461143357 ^ offset;
					int mixed = seed + -91356067 - offset ^ key;
					int step = (seed ^ -1340255660) + offset;
					ITypedValueReader<int> values = ((IEnumerableSource<int>)new ValueSequence(-1113431073 - seed ^ offset) { Seed = mixed }).GetEnumerator();
					try
					{
						while (values.Reset())
						{
							int value = values.GetCurrent();
							mixed ^= value - step;
							step -= mixed + 3 >> 8;
						}
					}
					finally
					{
						if (values != null)
						{
							values.Execute();
						}
					}
					key ^= ~-~-(-~-~~-~(890888193 - seed + offset));
					int scaled = mixed * (seed + -1877252636 + offset) % ((1275853366 ^ seed) - offset);
					key = scaled + key;
					state = state & (seed ^ 2145562035) - offset ^ (seed + 1113437853 ^ offset);
					streamKey = key;
					if (((int)flags & -~-~~-(-~-~~(1877257915 - seed - offset))) == 0)
					{
						state = (-1340338415 ^ seed) + offset;
					}
				}
				else
				{
					key = streamKey;
				}
				if (state == seed + 1113475035 - offset)
				{
					char[] fallbackChars = new char[3];
					fallbackChars[0] = (char)((seed ^ -1340255305) + offset);
					fallbackChars[1] = '0';
					fallbackChars[2] = (char)(seed + 1113431161 - offset);
					return new string(fallbackChars);
				}
				int position = id ^ (-1995574492 ^ seed ^ offset) ^ key;
				position ^= -282145478 - seed + offset;
				// The stream position comes from the id and the key, so each id maps to one entry
				// offset.
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (keyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ (seed ^ 1340248841) - offset ^ position);
					}
					else
					{
						entryKeyLength = keyLength;
					}
					if (entryKeyLength == 0)
					{
						entryKey = null;
					}
					else
					{
						entryKey = reader.ReadBytes(entryKeyLength);
						for (int i = 0; i != entryKey.Length; i++)
						{
							entryKey[i] ^= (byte)(streamKey >> ((i & 3) << 3));
						}
					}
				}
				int header = reader.ReadInt32() ^ position ^ ~-(-~~-~-~(1807649429 - seed + offset)) ^ key;
				if (header == (-1877257929 + seed ^ offset))
				{
					byte[] redirect = reader.ReadBytes(4);
					id = -1043822576 - seed - offset ^ key;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					continue;
				}
				stateSnapshot = state;
				expected = 1341793447 ^ seed ^ offset;
				rawHeader = header;
				check = stateSnapshot - 12;
				length = header & seed + -1608822474 + offset;
				data = reader.ReadBytes(length);
				token = publicKeyToken;
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncRoot);
				}
			}
			// The flag bits in the header were read under the lock. Decoding below works only on
			// local copies, so it runs without the lock.
			bool isAscii = (rawHeader & (seed ^ -1880970207) - offset) != 0;
			bool isCompressed = (rawHeader & 270225719 + seed + offset) != 0;
			bool skipCache = (rawHeader & (seed ^ 1877126177) - offset) != 0;
			// entryKey must hold at least three bytes. A null entry key, when its length is zero,
			// would throw here.
			byte keyByte = entryKey[1];
			int count = data.Length;
			byte previous = (byte)(count + 11 ^ 7 + keyByte);
			uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
			ushort pad = 0;
			for (int i = 0; i < count; i++)
			{
				if ((i & 1) == 0)
				{
					generator = generator * (uint)(1113513268 + seed ^ offset) + (uint)((-1312362470 ^ seed) + offset);
					pad = (ushort)(generator >> 16);
				}
				byte padByte = (byte)pad;
				pad >>= 8;
				byte current = data[i];
				// Each output byte depends on the previous ciphertext byte, so bytes have to be
				// processed in order from the start.
				data[i] = (byte)(current ^ keyByte ^ previous + 3 ^ padByte);
				previous = current;
			}
			if ((token != null) != (expected != stateSnapshot))
			{
				for (int i = 0; i < length; i++)
				{
					byte tokenByte = token[7 & i];
					tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
					data[i] = (byte)(data[i] ^ tokenByte);
				}
			}
			byte[] plain;
			int plainLength;
			if (!isCompressed)
			{
				plain = data;
				plainLength = length;
			}
			else
			{
				// A compressed payload starts with a four-byte output length in mixed byte order.
				// Decompression reads from offset 4.
				plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				plain = new byte[plainLength];
				Decompress(data, 4, plain);
			}
			if (isAscii && check == expected - 12)
			{
				char[] text = new char[plainLength];
				for (int i = 0; i < plainLength; i++)
				{
					text[i] = (char)plain[i];
				}
				result = new string(text);
			}
			else
			{
				// A payload that is not ASCII is UTF-16LE. An odd byte count drops the final byte.
				result = Encoding.Unicode.GetString(plain, 0, plain.Length);
			}
			check += (seed + 1113430966 ^ offset) + (3 & check) << 5;
			if (check != expected - 12 + ((seed ^ -1340255650) + offset + (expected - 12 & 3) << 5))
			{
				int fallback = length + id ^ 1114367641 + seed - offset ^ check & -1113429780 - seed + offset;
				StringBuilder format = new StringBuilder();
				int formatChar = (1340255385 ^ seed) - offset;
				format.Append((char)(byte)formatChar);
				result = fallback.ToString(format.ToString());
			}
			// Some entries set a flag that keeps them out of the cache, so each of their calls
			// reads the stream again.
			if (!skipCache & cacheResult)
			{
				result = string.Intern(result);
				cache[id] = result;
				// Once 55 strings are cached, the stream and keys are released. Later ids that are
				// not cached reopen the resource, because reader is null again.
				if (cache.Count == 55)
				{
					bool releaseTaken = false;
					ConcurrentDictionary<int, string> releaseRoot = cache;
					try
					{
						Monitor.Enter(releaseRoot, ref releaseTaken);
						reader.Close();
						reader = null;
						sharedKey = null;
						publicKeyToken = null;
					}
					finally
					{
						if (releaseTaken)
						{
							Monitor.Exit(releaseRoot);
						}
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// GetName can throw in some hosts. Parsing FullName gives the same identity as a fallback.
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
	/// An empty token is treated as null, so unsigned assemblies skip the token pass.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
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

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace trace, int index)
	{
		// The frame after the given index is checked first. After that, any frame from this
		// assembly counts as a trusted caller.
		index = index + 1;
		StackFrame frame = trace.GetFrame(index);
		Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			byte[] token = GetPublicKeyToken(GetAssemblyName(assembly));
			if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
			{
				return true;
			}
		}
		while (true)
		{
			frame = trace.GetFrame(++index);
			if (frame == null)
			{
				break;
			}
			assembly = frame.GetMethod()?.DeclaringType?.Assembly;
			if (assembly != null && assembly == typeof(StringResources).Assembly)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each flag byte covers eight items. A set bit is a back-reference of two bytes: the length is
	/// the top 6 bits plus 3, and the distance is the low 10 bits. A clear bit is one literal byte.
	/// </summary>
	private static void Decompress(byte[] source, int sourceOffset, byte[] target)
	{
		int num = 0;
		int num2 = 0;
		int num3 = 128;
		int num4 = target.Length;
		while (num < num4)
		{
			if ((num3 <<= 1) == 256)
			{
				num3 = 1;
				num2 = source[sourceOffset++];
			}
			if ((num2 & num3) != 0)
			{
				int num5 = (source[sourceOffset] >> 2) + 3;
				int num6 = ((source[sourceOffset] << 8) | source[sourceOffset + 1]) & 0x3FF;
				sourceOffset += 2;
				int num7 = num - num6;
				// A distance that reaches before the start of the output stops decoding, and the
				// rest of target stays zero.
				if (num7 < 0)
				{
					break;
				}
				do
				{
					target[num++] = target[num7++];
				}
				while ((num5 = num5 - 1) >= 0 && num < num4);
			}
			else
			{
				target[num++] = source[sourceOffset++];
			}
		}
	}
}
