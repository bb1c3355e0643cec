/*
 * Declares a disposable timer with a settable interval and elapsed handler that callers start and
 * stop.
 */
using System;
using System.Timers;

namespace Ellavan.Common.Sit.OperationService.Helper
{
	internal interface INonPeriodicTimer : IDisposable
	{
		double Interval { get; set; }
		void SetNextHandler(ElapsedEventHandler action);

		void Start();
		void Stop();
	}
}
