/*
 * Contract for running an action, with or without an argument, on another thread.
 */
using System;

namespace Ellavan.Common.Services.Threading
{
	public interface IThreadPool
	{
		void QueueUserWorkItem<T>(Action<T> action, T arg);
		void QueueUserWorkItem(Action action);
	}
}
