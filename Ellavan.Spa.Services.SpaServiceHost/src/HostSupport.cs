// Missing from the tree; written from their caller (Services/TaskService): the message a failed ping
// of an instance service is reported with (a resource whose name is plain in the code, in its
// plainest form), and the mapping of the levels the instance services report to the host's own.
using System;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ServiceLogEventLevel = Ellavan.Spa.Services.Interfaces.LogEventLevel;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal static class ResourceStrings
    {
        public const string PingServiceFailedError = "The instance service did not answer the ping.";
    }

    internal static class TypeConverter
    {
        /// <summary>The same level by name; the service's Off and Stop (no event) are the host's None.</summary>
        public static LogEventLevel Convert(ServiceLogEventLevel level)
        {
            switch (level)
            {
                case ServiceLogEventLevel.Trace: return LogEventLevel.Trace;
                case ServiceLogEventLevel.Info: return LogEventLevel.Info;
                case ServiceLogEventLevel.Warn: return LogEventLevel.Warn;
                case ServiceLogEventLevel.Error: return LogEventLevel.Error;
                case ServiceLogEventLevel.Fatal: return LogEventLevel.Fatal;
                case ServiceLogEventLevel.Off:
                case ServiceLogEventLevel.Stop:
                    return LogEventLevel.None;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
    }
}
