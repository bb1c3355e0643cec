/*
 * Filters trace output by one process-wide RichTraceLevel: a message is written through
 * Trace.TraceInformation only when the current level is at or above the message's level.
 */
using System.Diagnostics;

namespace Ellavan.Common.Services 
{
	public static class TraceHelper 
	{
		/// <summary>
		/// Defaults to Debug, the highest level, so every message passes until a lower level is
		/// set.
		/// </summary>
		private static RichTraceLevel traceLevel = RichTraceLevel.Debug;

		public static RichTraceLevel TraceLevel 
		{
			get => traceLevel;
			set => traceLevel = value;
		}
	
		public static void TraceVerbose(string message)
		{
			Trace(RichTraceLevel.Verbose, message);
		}

		public static void TraceDebug(string message)
		{
			Trace(RichTraceLevel.Debug, message);
		}
	
		private static void Trace(RichTraceLevel requiredLevel, string message)
		{
			// Example: with the level at Info (3), Verbose (4) and Debug (5) messages are dropped.
			if (traceLevel >= requiredLevel)
				global::System.Diagnostics.Trace.TraceInformation(message);
		}

		public static void TraceVerbose(string format, params object[] args)
		{
			Trace(RichTraceLevel.Verbose, format, args);
		}

		public static void TraceDebug(string format, params object[] args)
		{
			Trace(RichTraceLevel.Debug, format, args);
		}
	
		private static void Trace(RichTraceLevel requiredLevel, string format, params object[] args)
		{
			if (traceLevel >= requiredLevel)
				global::System.Diagnostics.Trace.TraceInformation(format, args);
		}
	}
}
