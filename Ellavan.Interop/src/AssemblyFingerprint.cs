/*
 * Computes a 64-bit value tied to this assembly's name, its public key token and the metadata
 * tokens of its own types, and caches it in one shared state object. ComputeFingerprint first
 * checks two callers: the direct calling assembly, and the method three frames up the stack. Both
 * must belong to this assembly, or the result is zero. On the first accepted call it hashes the
 * identity bytes and stores the result under a lock, and later calls read the stored value.
 * Several empty anchor classes are used only through their metadata tokens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyFingerprint
{
	private sealed partial class FingerprintState
	{
		private int lowPart;

		private int highPart;

		internal FingerprintState()
		{
			// Starts at zero, which ComputeFingerprint reads as "not yet computed".
			bv(0L);
		}
	}

	private sealed class KeyDeriver
	{
		/// <summary>
		/// Combines the metadata tokens of KeyDeriver, AnchorFive, AnchorOne and AnchorThree with
		/// AnchorFive.cf() through the helpers on p, so the result changes whenever those types
		/// receive different tokens.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int DeriveKey()
		{
			return p.bx(GetMetadataToken(typeof(KeyDeriver)), p.ca(p.bz(GetMetadataToken(typeof(AnchorFive)), GetMetadataToken(typeof(AnchorOne))), p.ca(GetMetadataToken(typeof(AnchorThree)) ^ unchecked(-~-~~-~-~-~-592584741), AnchorFive.cf())));
		}
	}

	private sealed partial class AnchorOne
	{
	}

	private sealed class AnchorTwo
	{
	}

	private sealed class AnchorThree
	{
	}

	private sealed class AnchorFour
	{
	}

	private sealed partial class AnchorFive
	{
	}

	/// <summary>
	/// One instance shared by all callers; it is also the lock object, so the compute-and-store
	/// step runs on one thread at a time.
	/// </summary>
	private static FingerprintState state = new FingerprintState();

	/// <summary>
	/// Zero is both the rejection result and the "not computed" marker, so a hash that happened to
	/// end at zero would be recomputed on every call.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long ComputeFingerprint()
	{
		if ((object)Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly || !CheckCaller())
		{
			return 0L;
		}
		long value;
		lock (state)
		{
			value = state.bv();
			if (value == 0L)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				List<byte> bytes = new List<byte>();
				AssemblyName assemblyName;
				try
				{
					assemblyName = executingAssembly.GetName();
				}
				catch
				{
					assemblyName = new AssemblyName(executingAssembly.FullName);
				}
				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
				// Treats an empty token like a missing one, so an unsigned assembly adds no token
				// bytes.
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
				if (publicKeyToken != null)
				{
					bytes.AddRange(publicKeyToken);
				}
				// The simple name contributes two bytes per character (UTF-16).
				bytes.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
				int typeToken = GetMetadataToken(typeof(AssemblyFingerprint));
				int anchorToken = AnchorOne.cb();
				// Interleaves the two tokens' bytes; with typeToken 0x02000010 and anchorToken
				// 0x02000011 the eight bytes are 00 00 00 11 10 00 02 02.
				bytes.Add((byte)(typeToken >> 16));
				bytes.Add((byte)(anchorToken >> 8));
				bytes.Add((byte)(typeToken >> 8));
				bytes.Add((byte)anchorToken);
				bytes.Add((byte)typeToken);
				bytes.Add((byte)(anchorToken >> 16));
				bytes.Add((byte)(typeToken >> 24));
				bytes.Add((byte)(anchorToken >> 24));
				int count = bytes.Count;
				ulong hash = 0uL;
				// Each byte is added and mixed by shift-add and shift-xor, then overwritten with
				// zero in the list once consumed.
				for (int index = 0; index != count; index++)
				{
					hash += bytes[index];
					hash += hash << 20;
					hash ^= hash >> 12;
					bytes[index] = 0;
				}
				// Finishing shifts spread the last bytes across all 64 bits before the fixed XOR.
				hash += hash << 6;
				hash ^= hash >> 22;
				hash += hash << 30;
				value = (long)hash;
				value ^= 4939952879039713085L;
				state.bv(value);
			}
		}
		return value;
	}

	/// <summary>
	/// Exists as its own frame; the frame index in IsCalledFromOwnAssembly counts on exactly this
	/// nesting under ComputeFingerprint.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool CheckCaller()
	{
		if (!IsCalledFromOwnAssembly())
		{
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCalledFromOwnAssembly()
	{
		// Frame 0 is this method, 1 CheckCaller, 2 ComputeFingerprint, 3 whoever called
		// ComputeFingerprint; NoInlining on all three keeps that count stable.
		Type type = new StackTrace().GetFrame(3)?.GetMethod()?.DeclaringType;
		if (type == typeof(RuntimeMethodHandle))
		{
			return false;
		}
		if (type == null)
		{
			return false;
		}
		if (type.Assembly != typeof(AssemblyFingerprint).Assembly)
		{
			return false;
		}
		return true;
	}

	private static int GetMetadataToken(Type type)
	{
		return type.MetadataToken;
	}
}
