/*
 * Retries an action until it succeeds. After each failure it asks the supplied getter for a delay
 * in milliseconds, given the attempt number and the exception. A negative delay, or a missing
 * getter, rethrows that failure.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.Services
{
    public class TimeoutExecutor : IExecutor
	{
		private readonly Func<int, Exception, int> timeoutGetter;

		public TimeoutExecutor(Func<int, Exception, int> timeoutGetter)
		{
			this.timeoutGetter = timeoutGetter;
		}

		public void Execute(Action action)
		{
			int timeOut = -1; // By default exception will be rethrown
			int iterationNumber = 0;
			do
			{
				try
				{
					iterationNumber++;
					action();
					break;
				}
				catch (Exception ex)
				{
					Trace.TraceInformation("Iteration number - {0}", iterationNumber);
					if (this.timeoutGetter != null)
						timeOut = this.timeoutGetter(iterationNumber, ex);
					else
						Trace.TraceWarning("Timeout getter is null.");
					Trace.TraceInformation("Timeout is {0} msec.", timeOut);
					// Example: a getter that returns 100 for attempts 1 and 2 and -1 after that
					// sleeps 100 ms twice, then rethrows the third failure. A delay of 0 retries
					// at once.
					if (timeOut >= 0)
						Thread.Sleep(timeOut);
					else
						throw;
				}
			} while (timeOut >= 0);
		}
	}
}
