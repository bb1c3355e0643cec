// Written from its caller (HealthService: the health-log level counts handed to the host). The host's
// side (172 Ellavan.Spa.Services.SpaServiceHost.TypeConverter) maps them back.
using System;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ServiceLogEventLevel = Ellavan.Spa.Services.Interfaces.LogEventLevel;

namespace Ellavan.Spa.Services
{
    internal static class TypeConverter
    {
        /// <summary>The same level by name; None (no event) is the service's Off, and Debug, which the service has not, its Trace.</summary>
        public static ServiceLogEventLevel Convert(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.None: return ServiceLogEventLevel.Off;
                case LogEventLevel.Trace:
                case LogEventLevel.Debug:
                    return ServiceLogEventLevel.Trace;
                case LogEventLevel.Info: return ServiceLogEventLevel.Info;
                case LogEventLevel.Warn: return ServiceLogEventLevel.Warn;
                case LogEventLevel.Error: return ServiceLogEventLevel.Error;
                case LogEventLevel.Fatal: return ServiceLogEventLevel.Fatal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
    }
}
