/*
 * Runs an action under a ThreadPolicy with the platform threading primitives, through one shared
 * static instance. Alias names such as Multi or UseCurrent equal a handled value and take the same
 * branch. A null action throws ArgumentNullException.
 */
using System;
using System.Threading;

using Ellavan.Common.Sit.OperationService.Configuration;

namespace Ellavan.Common.Sit.OperationService.ThreadStarter
{
	internal class SystemThreadStarter : IThreadStarter
	{
		private static readonly SystemThreadStarter Singletone = new SystemThreadStarter();

		public static SystemThreadStarter Instance
		{
			get
			{
				return Singletone;
			}
		}

		public void StartThread(ThreadPolicy threadPolicy, Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			switch (threadPolicy)
			{
				case ThreadPolicy.NewThread:
					// A foreground thread keeps the process alive until the action returns.
					new Thread(() => action()).Start();
					break;
				case ThreadPolicy.ThreadPool:
					// The pool's state argument is ignored.
					ThreadPool.QueueUserWorkItem(x => action());
					break;
				case ThreadPolicy.NewBackgroundThread:
					// A background thread does not keep the process alive once all foreground
					// threads end.
					new Thread(() => action()) { IsBackground = true }.Start();
					break;
				case ThreadPolicy.CurrentThread:
					// This runs synchronously, so exceptions from the action reach the caller
					// directly.
					action();
					break;
				default:
					// None, and any value that matches no case, ends up here.
					throw new ArgumentException(
						$"Specified thread starting policy \"{threadPolicy}\" is not supported",
						nameof(threadPolicy)
					);
			}
		}
	}
}
