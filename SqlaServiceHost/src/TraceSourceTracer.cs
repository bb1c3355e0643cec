using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Sit.Tracer;

sealed class TraceSourceTracer : ITracer
{
	private readonly TraceSourceId traceSourceId;

	public TraceSourceTracer(string sourceName)
	{
		traceSourceId = new TraceSourceId(sourceName);
		Logger.AddOrUpdateSource(traceSourceId);
	}

	public void Debug(string message)
	{
		Logger.Debug(traceSourceId, message);
	}

	public void Error(string message)
	{
		Logger.TraceError(traceSourceId, message);
	}

	public void Info(string message)
	{
		Logger.TraceInformation(traceSourceId, message);
	}

	public void Warning(string message)
	{
		Logger.TraceWarning(traceSourceId, message);
	}

	public static TraceSourceTracer Create(string sourceName)
	{
		return new TraceSourceTracer(sourceName);
	}
}
