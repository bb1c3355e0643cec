// Lost from the tree under this namespace (no file declares Ellavan.SQLA.Common.LogUtils); written
// from its callers in 153 (SnapshotCollector, GroupMembershipSync, the collect jobs). It is built
// into Ellavan.SQLA.Sit because the membership logger is the SitLib ILog, which
// Ellavan.SQLA.Common does not reference.
using System;
using System.Diagnostics;
using System.Globalization;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.SQLA.Common.LogUtils
{
    /// <summary>
    /// The log of one collection: every message is prefixed with the monitored object and item it
    /// belongs to, and written to the trace source of its kind.
    /// </summary>
    public class CollectLogger
    {
        private readonly TraceSource source;
        private readonly string prefix;

        public CollectLogger(string sourceName, string managedObject, string item)
        {
            source = new TraceSource(sourceName, SourceLevels.All);
            prefix = string.Format(CultureInfo.InvariantCulture, "[{0}\\{1}] ", managedObject, item);
        }

        public void TraceInformation(string message)
        {
            Write(TraceEventType.Information, message);
        }

        public void TraceWarning(string message)
        {
            Write(TraceEventType.Warning, message);
        }

        public void TraceError(string message)
        {
            Write(TraceEventType.Error, message);
        }

        public void Debug(string message)
        {
            Write(TraceEventType.Verbose, message);
        }

        private void Write(TraceEventType type, string message)
        {
            source.TraceEvent(type, 0, prefix + message);
        }
    }

    /// <summary>The named logs of a SQL Server state-in-time collection.</summary>
    public static class LogHelper
    {
        public static CollectLogger GetCollectLogger(string managedObject, string item)
        {
            return new CollectLogger("SqlaSitCollect", managedObject, item);
        }

        public static CollectLogger GetPrincipalLogger(string managedObject, string item)
        {
            return new CollectLogger("SqlaSitPrincipal", managedObject, item);
        }

        public static ILog GetMembershipLogger(string managedObject, string item)
        {
            return new MembershipLog(new CollectLogger("SqlaSitMembership", managedObject, item));
        }

        /// <summary>The SitLib log the group member lookups write to, over a CollectLogger.</summary>
        private sealed class MembershipLog : ILog
        {
            private readonly CollectLogger logger;

            public MembershipLog(CollectLogger logger)
            {
                this.logger = logger;
            }

            public void Trace(object message) { logger.Debug(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void TraceFormat(string format, params object[] args) { Trace(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void TraceFormat(IFormatProvider formatProvider, string format, params object[] args) { Trace(string.Format(formatProvider, format, args)); }
            public void Debug(object message) { logger.Debug(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void DebugFormat(string format, params object[] args) { Debug(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args) { Debug(string.Format(formatProvider, format, args)); }
            public void Info(object message) { logger.TraceInformation(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void InfoFormat(string format, params object[] args) { Info(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args) { Info(string.Format(formatProvider, format, args)); }
            public void Warn(object message) { logger.TraceWarning(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void WarnFormat(string format, params object[] args) { Warn(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args) { Warn(string.Format(formatProvider, format, args)); }
            public void Error(object message) { logger.TraceError(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void ErrorFormat(string format, params object[] args) { Error(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args) { Error(string.Format(formatProvider, format, args)); }
            public void Fatal(object message) { logger.TraceError(Convert.ToString(message, CultureInfo.InvariantCulture)); }
            public void FatalFormat(string format, params object[] args) { Fatal(string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args) { Fatal(string.Format(formatProvider, format, args)); }
        }
    }
}
