/*
 * Provides generic EventArgs subclasses that carry one to four typed values. The constructor sets
 * each value, and a read-only property returns it. No arity checks or conversions are done, and
 * null or default values are stored as given. These classes let an event pass typed payloads
 * without declaring a dedicated argument class per event.
 */
using System;

namespace Ellavan.Common.Sit
{
	#region EventArgs<T>
	public class EventArgs<T> : EventArgs
	{
		private readonly T instance;
		public EventArgs(T instance)
		{
			this.instance = instance;
		}

		public T Instance { get { return instance; } }
	}
	#endregion

	#region EventArgs<T1, T2>
	/// <summary>
	/// Instance1 and Instance2 match the constructor arguments in order.
	/// </summary>
	public class EventArgs<T1, T2> : EventArgs
	{
		private readonly T1 instance1;
		private readonly T2 instance2;
		public EventArgs(T1 instance1, T2 instance2)
		{
			this.instance1 = instance1;
			this.instance2 = instance2;
		}

		public T1 Instance1 { get { return instance1; } }
		public T2 Instance2 { get { return instance2; } }
	}
	#endregion

	#region EventArgs<T1, T2, T3>
	/// <summary>
	/// Extends the same pattern to three values.
	/// </summary>
	public class EventArgs<T1, T2, T3> : EventArgs
	{
		private readonly T1 instance1;
		private readonly T2 instance2;
		private readonly T3 instance3;

		public EventArgs(T1 instance1, T2 instance2, T3 instance3)
		{
			this.instance1 = instance1;
			this.instance2 = instance2;
			this.instance3 = instance3;
		}

		public T1 Instance1 { get { return instance1; } }
		public T2 Instance2 { get { return instance2; } }
		public T3 Instance3 { get { return instance3; } }
	}
	#endregion

	#region EventArgs<T1, T2, T3, T4>
	/// <summary>
	/// Four values is the largest arity these classes provide.
	/// </summary>
	public class EventArgs<T1, T2, T3, T4> : EventArgs
	{
		private readonly T1 instance1;
		private readonly T2 instance2;
		private readonly T3 instance3;
		private readonly T4 instance4;

		public EventArgs(T1 instance1, T2 instance2, T3 instance3, T4 instance4)
		{
			this.instance1 = instance1;
			this.instance2 = instance2;
			this.instance3 = instance3;
			this.instance4 = instance4;
		}

		public T1 Instance1 { get { return instance1; } }
		public T2 Instance2 { get { return instance2; } }
		public T3 Instance3 { get { return instance3; } }
		public T4 Instance4 { get { return instance4; } }
	}
	#endregion
}
