/*
 * Computes the 32-bit FNV-1a hash of a string's characters; null gives 0.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal sealed class StringHasher
{
	internal static uint ComputeFnvHash(string s)
	{
		uint result = default(uint);
		if (s != null)
		{
			result = 2166136261u;
			int index = 0;
			while (index < s.Length)
			{
				// For "a", (2166136261 ^ 97) * 16777619 wraps to 0xE40C292C; an empty string
				// returns 2166136261.
				result = (s[index] ^ result) * 16777619u;
				index++;
			}
		}
		return result;
	}
}
