/*
 * Adapts a Common.Logging logger to the SitLib ILog interface, so code that expects the latter can
 * log through the former. The constructor stores the logger once. Every method then passes its
 * arguments unchanged to the method of the same name on that stored logger, with no filtering,
 * level check or formatting of its own.
 */
using System;

internal sealed class LogAdapter : Ellavan.Common.SitLib.Utils.ILog
{
    /// <summary>
    /// The logger that receives every call; only the constructor sets it, and all the forwarding
    /// methods read it.
    /// </summary>
    protected Common.Logging.ILog wrapped;

    /// <summary>
    /// The logger is not checked for null, so a null one is stored and any later logging call then
    /// throws NullReferenceException.
    /// </summary>
    public LogAdapter(Common.Logging.ILog logger)
    {
        wrapped = logger;
    }

    public void Debug(object message)
    {
        this.wrapped.Debug(message);
    }

    /// <summary>
    /// The args array is passed on as the same array, so the wrapped logger does the formatting,
    /// not this adapter.
    /// </summary>
    public void DebugFormat(string format, params object[] args)
    {
        this.wrapped.DebugFormat(format, args);
    }

    /// <summary>
    /// The format provider is passed through as given, so the wrapped logger applies
    /// culture-specific formatting.
    /// </summary>
    public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.DebugFormat(formatProvider, format, args);
    }

    public void Error(object message)
    {
        this.wrapped.Error(message);
    }

    public void ErrorFormat(string format, params object[] args)
    {
        this.wrapped.ErrorFormat(format, args);
    }

    public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.ErrorFormat(formatProvider, format, args);
    }

    public void Fatal(object message)
    {
        this.wrapped.Fatal(message);
    }

    public void FatalFormat(string format, params object[] args)
    {
        this.wrapped.FatalFormat(format, args);
    }

    public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.FatalFormat(formatProvider, format, args);
    }

    public void Info(object message)
    {
        this.wrapped.Info(message);
    }

    public void InfoFormat(string format, params object[] args)
    {
        this.wrapped.InfoFormat(format, args);
    }

    public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.InfoFormat(formatProvider, format, args);
    }

    public void Trace(object message)
    {
        this.wrapped.Trace(message);
    }

    public void TraceFormat(string format, params object[] args)
    {
        this.wrapped.TraceFormat(format, args);
    }

    public void TraceFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.TraceFormat(formatProvider, format, args);
    }

    public void Warn(object message)
    {
        this.wrapped.Warn(message);
    }

    public void WarnFormat(string format, params object[] args)
    {
        this.wrapped.WarnFormat(format, args);
    }

    public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args)
    {
        this.wrapped.WarnFormat(formatProvider, format, args);
    }
}
