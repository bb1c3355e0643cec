/*
 * Reads buffered records in order from memory. The parallel list of positions must be sorted
 * ascending, because the Position setter binary-searches it to move the read index.
 */
using System;
using System.Collections.Generic;

internal sealed class PositionedListReader<T> : IRecordReader<T>, IDisposable
{
	public PositionedListReader(IEnumerable<T> items, IList<long> positions)
	{
		this.items.AddRange(items);
		this.positions.AddRange(positions);
	}

	public long Position
	{
		get
		{
			if (this.positions.Count <= 0)
			{
				// With no positions, the position always reads zero and setting it does nothing.
				return 0L;
			}
			return this.positions[this.index];
		}
		set
		{
			if (this.positions.Count > 0)
			{
				this.index = this.positions.BinarySearch(value);
			}
		}
	}

	public bool EndOfStorage
	{
		get
		{
			return this.index >= this.items.Count;
		}
	}

	public T Read()
	{
		if (this.index < this.items.Count)
		{
			List<T> list = this.items;
			int current = this.index;
			this.index = current + 1;
			return list[current];
		}
		return default(T);
	}

	public void Dispose()
	{
		// After Dispose, EndOfStorage is true and Read returns the default value.
		this.index = 0;
		this.items.Clear();
		this.positions.Clear();
	}

	private int index;

	private List<T> items = new List<T>();

	private List<long> positions = new List<long>();
}
