/*
 * Builds integer sequences from chained lazy iterators: Scramble reads Accumulate, and Accumulate
 * reads Doubling. Doubling reports back through a callback that changes the count captured by
 * Accumulate. Scramble yields at most seven values.
 */
using System.Collections.Generic;

internal static class SequenceGenerator
{
	internal delegate void Callback<T0>(T0 p0);

	internal static IEnumerable<int> Doubling(int seed, Callback<int> callback)
	{
		int value = 1;
		callback(seed - 1787579056);
		while (true)
		{
			yield return value;
			value += value;
			if (value == 64)
			{
				callback(value - 7);
				value = 5;
			}
		}
	}

	internal static IEnumerable<int> Accumulate(int count)
	{
		int previous = 0;
		int current = 1;
		foreach (int step in Doubling(current, delta => count += delta))
		{
			yield return current;
			count--;
			if (count == 0)
			{
				yield break;
			}
			int last = current;
			// Addition binds before ^, so this line computes (last + previous + count) ^
			// (319933115 + step).
			current = last + previous + count ^ 319933115 + step;
			previous = last;
		}
	}

	internal static IEnumerable<int> Scramble(int seed)
	{
		int remaining = 7;
		foreach (int value in Accumulate(seed))
		{
			int result = value ^ seed;
			if ((result & 3) == 0)
			{
				result ^= 1530026394;
			}
			remaining--;
			if ((result & 15) == 0)
			{
				result ^= 1211658823 ^ remaining;
			}
			yield return result;
			if (remaining == 0)
			{
				yield break;
			}
		}
	}
}
