using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.Snapshot;

/// <summary>Runs a set of read handlers and measures the time spent in them.</summary>
internal sealed class TimedReadContextHandler : IReadContextHandler
{
	private readonly Stopwatch stopwatch;

	private readonly IEnumerable<IReadContextHandler> readHandlers;

	/// <summary>Initializes a new instance of this class.</summary>
	/// <param name="readHandlers">The read handlers.</param>
	public TimedReadContextHandler(IEnumerable<IReadContextHandler> readHandlers)
	{
		this.readHandlers = readHandlers;
		stopwatch = new Stopwatch();
	}

	/// <summary>Gets the read handlers.</summary>
	public IEnumerable<IReadContextHandler> GetChildHandlers()
	{
		return readHandlers;
	}

	/// <summary>Passes the context to each read handler in turn.</summary>
	/// <param name="context">The context.</param>
	public void Process(IObjectPropertiesReadContext context)
	{
		// Start and Stop accumulate, so Elapsed sums every Process call on this instance rather
		// than only the latest one.
		stopwatch.Start();
		foreach (var handler in GetChildHandlers())
		{
			// Handlers run in enumeration order on the same context, so a later handler sees what
			// earlier ones wrote.
			handler.Process(context);
		}
		// If a handler throws, Stop is skipped and the stopwatch keeps running.
		stopwatch.Stop();
	}

	/// <summary>Gets the elapsed time.</summary>
	public System.TimeSpan GetElapsed()
	{
		return stopwatch.Elapsed;
	}
}
