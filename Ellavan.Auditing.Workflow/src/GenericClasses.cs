/*
 * Two small adapters: a work item that collects data from a batch provider and pushes it through a
 * conveyor, and a comparer that orders position reader states by their values alone.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Workflow;

internal sealed class ConveyorWorkItem<TBatch> : IWorkItem, IDisposable
{
	private readonly IAuditDataBatchProvider<TBatch> _source;

	private readonly IAuditDataConveyor<TBatch> _conveyor;

	private string _name;

	public ConveyorWorkItem(IAuditDataBatchProvider<TBatch> source, IAuditDataConveyor<TBatch> conveyor, string name = null)
	{
		_source = source;
		_conveyor = conveyor;
		// A null or empty name becomes a fresh GUID in 32-hex-digit form, the same rule
		// ActionWorkItem applies.
		SetName(SetDefaultNameIfEmpty(name));
	}

	private static string SetDefaultNameIfEmpty(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return Guid.NewGuid().ToString("N");
		}
		return name;
	}

	public void Process()
	{
		// Each Process call triggers a new collection, and its result goes straight to the
		// conveyor without buffering here.
		_conveyor.Process(_source.CollectAuditData());
	}

	public string Name => _name;

	private void SetName(string value)
	{
		_name = value;
	}

	/// <summary>
	/// Only the source is disposed, and only if it implements IDisposable; the conveyor is not
	/// disposed here.
	/// </summary>
	public void Dispose()
	{
		if (_source is IDisposable disposable)
		{
			disposable.Dispose();
		}
	}
}

internal sealed class PairComparer<TKey, TValue> : IComparer<PositionReaderState<TKey, TValue>>
{
	private readonly IComparer<TValue> _comparer;

	public PairComparer(IComparer<TValue> comparer)
	{
		_comparer = comparer;
	}

	public int Compare(PositionReaderState<TKey, TValue> x, PositionReaderState<TKey, TValue> y)
	{
		// Keys play no part; ordering rests entirely on the wrapped value comparer.
		return _comparer.Compare(x.GetValue(), y.GetValue());
	}
}
