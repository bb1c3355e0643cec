/*
 * Implements the logging interface with methods that discard every message, so code that needs an
 * ILogWriter can run with logging switched off. Only the trace level is kept, and nothing in this
 * class reads it to filter anything.
 */
namespace Ellavan.CommonAPI.Diagnostics
{
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Empty log writer.
    /// </summary>
    public class NullLogWriter : ILogWriter
    {
        /// <summary>
        /// Holds whatever level was last assigned, and the enum's zero value until then.
        /// </summary>
        private RichTraceLevel _traceLevel;

        /// <inheritdoc/>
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

        /// <inheritdoc/>
        public void TraceDebug(string message)
        {
        }

        /// <inheritdoc/>
        public void TraceError(string message)
        {
        }

        /// <inheritdoc/>
        public void TraceInformation(string message)
        {
        }

        /// <inheritdoc/>
        public void TraceInformation(string format, params object[] args)
        {
        }

        /// <inheritdoc/>
        public void TraceVerbose(string message)
        {
        }

        /// <inheritdoc/>
        public void TraceWarning(string message)
        {
        }

        /// <inheritdoc/>
        public void TraceWriteLine(string message)
        {
        }
    }
}
