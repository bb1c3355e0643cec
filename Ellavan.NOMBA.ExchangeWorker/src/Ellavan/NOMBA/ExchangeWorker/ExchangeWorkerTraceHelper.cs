/*
 * Starts ReopenableTraceManager with the given path and prefix, turning null into empty strings; a
 * failure is traced as an error and otherwise ignored, so the worker runs on.
 */
using System;
using System.Diagnostics;

namespace Ellavan.NOMBA.ExchangeWorker
{
	class ExchangeWorkerTraceHelper
	{
		public static void InitTracing(string path, string prefix = null)
		{
			try
			{
				var usePath = path ?? string.Empty;

				var usePrefix = string.IsNullOrEmpty(prefix) ? string.Empty : prefix;
				Common.Services.ReopenableTraceManager.InitTracing(usePath, usePrefix);
			}
			catch (Exception e)
			{
				Trace.TraceError(@"Cannot initiate tracing with {0} path and {1} name: {2}", path, prefix, e.ToString());
				return;
			}
		}
	}
}
