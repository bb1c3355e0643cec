using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal sealed class StringHasher
{
	/// <summary>
	/// FNV-1a over each UTF-16 char, wrapping on overflow; null returns 0.
	/// </summary>
	internal static uint ComputeFnvHash(string s)
	{
		uint result = default(uint);
		if (s != null)
		{
			result = 2166136261u;
			int num = 0;
			while (num < s.Length)
			{
				result = (s[num] ^ result) * 16777619u;
				num++;
			}
		}
		return result;
	}
}
