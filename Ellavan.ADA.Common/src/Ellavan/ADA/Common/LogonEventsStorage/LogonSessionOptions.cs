/*
 * Carries the lock type LogonSessionManager uses for its database; Mutex picks a mutex-based lock.
 */
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	public class LogonSessionOptions
	{
		private SynchronizationContextType synchronizationContext;

		public SynchronizationContextType SynchronizationContext
		{
			get { return this.synchronizationContext; }
			set { synchronizationContext = value; }
		}
	}
}
