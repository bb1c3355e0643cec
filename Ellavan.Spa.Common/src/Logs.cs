// Written from its callers (126, 141, 147: new LogMessageDecorator(logger, format)): the product's
// logger decorator of Ellavan.Spa.Common.Logs, missing from the tree.
using System;
using Common.Logging;
using Common.Logging.Factory;

namespace Ellavan.Spa.Common.Logs
{
    /// <summary>Passes every message, rewritten by the format function, to the wrapped logger.</summary>
    public class LogMessageDecorator : AbstractLogger
    {
        private readonly ILog target;
        private readonly Func<string, string> format;

        public LogMessageDecorator(ILog target, Func<string, string> format)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.format = format ?? throw new ArgumentNullException(nameof(format));
        }

        public override bool IsTraceEnabled => target.IsTraceEnabled;

        public override bool IsDebugEnabled => target.IsDebugEnabled;

        public override bool IsErrorEnabled => target.IsErrorEnabled;

        public override bool IsFatalEnabled => target.IsFatalEnabled;

        public override bool IsInfoEnabled => target.IsInfoEnabled;

        public override bool IsWarnEnabled => target.IsWarnEnabled;

        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            var text = format(message?.ToString());
            switch (level)
            {
                case LogLevel.Trace: target.Trace(text, exception); break;
                case LogLevel.Debug: target.Debug(text, exception); break;
                case LogLevel.Info: target.Info(text, exception); break;
                case LogLevel.Warn: target.Warn(text, exception); break;
                case LogLevel.Error: target.Error(text, exception); break;
                case LogLevel.Fatal: target.Fatal(text, exception); break;
            }
        }
    }
}
