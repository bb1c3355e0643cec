internal static partial class EnumeratorTypes
{
	private sealed class Holder
	{
		public int Code;

		public Holder()
		{
		}
	}

	internal sealed partial class SequenceEnumerator : l<int>, j, x<int>, v, IReleasable
	{
		/// <summary>
		/// Each enumerator keeps the state passed to its constructor; StringResolver builds a
		/// RangeEnumerator, sets Total with an object initializer, and enumerates it as
		/// l&lt;int&gt;.
		/// </summary>
		private int state;

		private int current;

		private int initialThreadId;

		private int counter;

		public int Value;

		private EnumeratorTypes.Holder holder;

		private int first;

		private int last;

		private x<int> source;

		private int step;

		/// <summary>
		/// Records the starting state and the creating thread's managed id, so later code can
		/// compare against the thread that made the instance; public fields are left for the
		/// creator to set.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public SequenceEnumerator(int initialState)
		{
			state = initialState;
			initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	internal sealed partial class SubscriptionEnumerator : l<int>, j, x<int>, v, IReleasable
	{
		private int state;

		private int current;

		private int initialThreadId;

		private EnumeratorTypes.Callback<int> callback;

		public EnumeratorTypes.Callback<int> Handler;

		private int counter;

		public int Limit;

		private int index;

		[System.Diagnostics.DebuggerHidden]
		public SubscriptionEnumerator(int initialState)
		{
			state = initialState;
			initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	internal sealed partial class RangeEnumerator : l<int>, j, x<int>, v, IReleasable
	{
		private int state;

		private int current;

		private int initialThreadId;

		private int counter;

		public int Total;

		private int index;

		private x<int> source;

		[System.Diagnostics.DebuggerHidden]
		public RangeEnumerator(int initialState)
		{
			state = initialState;
			initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	/// <summary>
	/// A single-argument callback with no result; SubscriptionEnumerator keeps one privately and
	/// exposes another through Handler.
	/// </summary>
	internal delegate void Callback<T0>(T0 p0);
}
