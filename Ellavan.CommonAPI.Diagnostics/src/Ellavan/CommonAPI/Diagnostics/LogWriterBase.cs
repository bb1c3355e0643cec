namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Base logging class.
    /// </summary>
    public abstract class LogWriterBase : ILogWriter
    {
        /// <summary>
        ///  Standard debug output trace listener.
        /// </summary>
        protected readonly DefaultTraceListener _standardDebugOutputTraceListener;

        /// <summary>
        /// Logger name.
        /// </summary>
        protected readonly string _loggerName;

        /// <summary>
        /// Shared by every writer; it sets the level that start messages are tagged with, not the
        /// filter.
        /// </summary>
        private static RichTraceLevel _defaultRichTraceLevel = RichTraceLevel.Info;
        private RichTraceLevel _traceLevel;
        private bool _printMessagesInDebugOutput = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogWriterBase"/> class.
        /// </summary>
        /// <param name="richTraceLevel">Current verbose level.</param>
        /// <param name="name">OPTIONAL. Logger name.</param>
        protected LogWriterBase(RichTraceLevel richTraceLevel, string name = null)
        {
            // Stored as given; no DefaultRichTraceLevel fallback is applied here.
            this.LogTraceLevel = richTraceLevel;
            this._loggerName = name;
            this._standardDebugOutputTraceListener = new DefaultTraceListener();
        }

        /// <summary>
        /// Gets or sets verbose level.
        /// </summary>
        public static RichTraceLevel DefaultRichTraceLevel
        {
            get
            {
                return _defaultRichTraceLevel;
            }

            set
            {
                _defaultRichTraceLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets log tracing level.
        /// </summary>
        public RichTraceLevel LogTraceLevel
        {
            get
            {
                return this._traceLevel;
            }

            set
            {
                this._traceLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether log messages should be in debug output stream.
        /// </summary>
        public bool EnableDebugOutput
        {
            get
            {
                return this._printMessagesInDebugOutput;
            }

            set
            {
                this._printMessagesInDebugOutput = value;
            }
        }

        /// <inheritdoc/>
        public void TraceInformation(string message)
        {
            this.CheckAndTraceMessage(message, RichTraceLevel.Info);
        }

        /// <inheritdoc/>
        public void TraceInformation(string format, params object[] args)
        {
            // string.Format runs before the level check, so a bad format throws even when Info is
            // filtered out.
            this.TraceInformation(string.Format(format, args));
        }

        /// <inheritdoc/>
        public void TraceError(string message)
        {
            this.CheckAndTraceMessage(message, RichTraceLevel.Error);
        }

        /// <inheritdoc/>
        public void TraceVerbose(string message)
        {
            this.CheckAndTraceMessage(message, RichTraceLevel.Verbose);
        }

        /// <inheritdoc/>
        public void TraceDebug(string message)
        {
            this.CheckAndTraceMessage(message, RichTraceLevel.Debug);
        }

        /// <inheritdoc/>
        public void TraceWarning(string message)
        {
            this.CheckAndTraceMessage(message, RichTraceLevel.Warning);
        }

        /// <summary>
        /// Trace message if message RichTraceLevel equals or higher that log RichTraceLevel.
        /// </summary>
        /// <param name="message">Message to trace.</param>
        /// <param name="type">Event trace type.</param>
        protected virtual void CheckAndTraceMessage(string message, RichTraceLevel type)
        {
            if (this.CheckLevel(type))
            {
                this.TraceMessageInternal(message, type);
            }
        }

        /// <summary>
        /// Trace message internal.
        /// </summary>
        /// <param name="message">Message to trace.</param>
        /// <param name="type">Message trace type.</param>
        protected virtual void TraceMessageInternal(string message, RichTraceLevel type)
        {
            // The level name is prefixed before the message goes to the file; only the debug
            // output also gets the logger name.
            message = MessageFormatter.FormatMessage(type.ToString()) + ": " + message;
            this.TraceWriteLine(message);

            if (this.EnableDebugOutput)
            {
                // A null logger name still yields the ": " prefix, because string concatenation
                // treats null as empty.
                message = this._loggerName + ": " + message;
                this._standardDebugOutputTraceListener.WriteLine(message);
            }
        }

        /// <summary>
        /// Check level.
        /// </summary>
        /// <param name="level">Current level.</param>
        /// <returns>True if log RichTraceLevel higher than level.</returns>
        protected bool CheckLevel(RichTraceLevel level)
        {
            // A message passes when its level is at or below the configured level in enum order,
            // so a higher LogTraceLevel lets more through.
            return this.LogTraceLevel >= level;
        }

        /// <summary>
        /// Trace info on start logger instance.
        /// </summary>
        protected virtual void TraceStartInfo()
        {
            try
            {
                // Bypasses CheckLevel, so the start banner is written at any configured level.
                this.TraceMessageInternal("Tracer starting", DefaultRichTraceLevel);
                Assembly assembly = EnvironmentTraceHelper.GetAssembly();
                EnvironmentTraceHelper.TraceEnvironmentInformation(assembly, this);
            }
            catch (Exception er)
            {
                this.TraceMessageInternal("Can not get LogWriter version info, error: " + er.ToString(), DefaultRichTraceLevel);
            }
        }

        /// <inheritdoc/>
        public abstract void TraceWriteLine(string message);
    }
}
