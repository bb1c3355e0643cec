/*
 * Adapts the standard TraceListener callbacks to a single abstract LogMessage, converting event
 * types to the logger's own levels and sending every message under the default source. It also
 * holds a replaceable message formatter that falls back to an empty one, and declares the
 * per-source level and open/close operations that subclasses supply.
 */
using System.Diagnostics;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal abstract class TraceListenerBase : TraceListener
{
	private IMessageFormatter formatter = null;

	/// <summary>
	/// The fallback is created lazily, so after SetMessageFormatter(null) the next call returns a
	/// new EmptyMessageFormatter.
	/// </summary>
	public IMessageFormatter GetMessageFormatter()
	{
		if (this.formatter == null)
			this.formatter = new EmptyMessageFormatter();
		return this.formatter;
	}

	public void SetMessageFormatter(IMessageFormatter formatter)
	{
		this.formatter = formatter;
	}

	public override void Write(string message)
	{
		this.LogMessage(TraceLevel.Info, TraceSourceId.Default, message);
	}

	public override void WriteLine(string message)
	{
		this.LogMessage(TraceLevel.Info, TraceSourceId.Default, message);
	}

	public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format)
	{
		this.LogMessage(ConvertToTraceLevel(eventType), TraceSourceId.Default, format);
	}

	/// <summary>
	/// If either format or args is null the message is empty, unlike the overload without args,
	/// which passes format as given.
	/// </summary>
	public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
	{
		string message = string.Empty;
		if (format != null && args != null)
			message = string.Format(format, args);
		this.LogMessage(ConvertToTraceLevel(eventType), TraceSourceId.Default, message);
	}

	/// <summary>
	/// Critical folds into Error, and any type not listed, such as the Start or Stop activity
	/// events, maps to Info.
	/// </summary>
	private TraceLevel ConvertToTraceLevel(TraceEventType traceEventType)
	{
		switch (traceEventType)
		{
			case TraceEventType.Verbose:
				return TraceLevel.Verbose;
			case TraceEventType.Information:
				return TraceLevel.Info;
			case TraceEventType.Warning:
				return TraceLevel.Warning;
			case TraceEventType.Error:
			case TraceEventType.Critical:
				return TraceLevel.Error;
			default:
				return TraceLevel.Info;
		}
	}

	public abstract void OpenSource(TraceSourceId source);

	public abstract void SetSourceLevel(TraceSourceId source, TraceLevel level);

	public abstract void CloseSource(TraceSourceId source);

	public abstract void LogMessage(TraceLevel level, TraceSourceId source, string message);

	public abstract void SetDefaultLevel(TraceLevel level);

	public abstract TraceLevel GetTraceLevel(TraceSourceId source);
}
