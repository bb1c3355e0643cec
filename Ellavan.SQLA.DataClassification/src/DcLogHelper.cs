// The data classification logs of Ellavan.SQLA.Common.LogUtils.LogHelper, lost from the tree. That
// class stands in 153 (Ellavan.SQLA.Sit) with the collect logs only and is static, so the members
// DataClassificationProcessor and ClassificationSourceSelector call are written here, in the global
// namespace, where both files find them before the imported class.
using System;
using System.Globalization;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.LogUtils;

internal static class LogHelper
{
    private const string DcSource = "SqlaDataClassification";

    /// <summary>The log of the data classification service.</summary>
    public static CollectLogger GetDcLogger()
    {
        return new CollectLogger(DcSource, "DataClassification", "Service");
    }

    /// <summary>The log of one monitored object's classification client.</summary>
    public static CollectLogger GetDcLogger(string moId)
    {
        return new CollectLogger(DcSource, moId, "DataClassification");
    }

    /// <summary>The log the classification receiver of one monitored object writes to.</summary>
    public static ILog GetDataClassificationLogger(string moId)
    {
        return new DcLog(new CollectLogger(DcSource, moId, "DcReceiver"));
    }

    /// <summary>The SitLib log over a CollectLogger.</summary>
    private sealed class DcLog : ILog
    {
        private readonly CollectLogger logger;

        public DcLog(CollectLogger logger)
        {
            this.logger = logger;
        }

        private static string Text(object message) => Convert.ToString(message, CultureInfo.InvariantCulture);

        public void Trace(object message) { logger.Debug(Text(message)); }
        public void TraceFormat(string format, params object[] args) { Trace(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void TraceFormat(IFormatProvider formatProvider, string format, params object[] args) { Trace(string.Format(formatProvider, format, args)); }
        public void Debug(object message) { logger.Debug(Text(message)); }
        public void DebugFormat(string format, params object[] args) { Debug(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args) { Debug(string.Format(formatProvider, format, args)); }
        public void Info(object message) { logger.TraceInformation(Text(message)); }
        public void InfoFormat(string format, params object[] args) { Info(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args) { Info(string.Format(formatProvider, format, args)); }
        public void Warn(object message) { logger.TraceWarning(Text(message)); }
        public void WarnFormat(string format, params object[] args) { Warn(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args) { Warn(string.Format(formatProvider, format, args)); }
        public void Error(object message) { logger.TraceError(Text(message)); }
        public void ErrorFormat(string format, params object[] args) { Error(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args) { Error(string.Format(formatProvider, format, args)); }
        public void Fatal(object message) { logger.TraceError(Text(message)); }
        public void FatalFormat(string format, params object[] args) { Fatal(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args) { Fatal(string.Format(formatProvider, format, args)); }
    }
}
