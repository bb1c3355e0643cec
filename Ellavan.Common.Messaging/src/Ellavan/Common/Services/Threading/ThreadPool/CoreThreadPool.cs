/*
 * Adapts IThreadPool to the runtime's shared System.Threading.ThreadPool, wrapping each action in
 * a WaitCallback whose state argument is ignored.
 */
using System;

namespace Ellavan.Common.Services.Threading.ThreadPool
{
	public class CoreThreadPool : IThreadPool
	{
		public void QueueUserWorkItem<T>(Action<T> action, T arg)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(o =>
			{
				action(arg);
			}), arg);
		}

		public void QueueUserWorkItem(Action action)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(o => action()), null);
		}
	}
}
