// Written from its callers in 171 (the synchronization tasks and ConfigurationService), after its
// SharePoint Online twin (120 Ellavan.O365.Spa.Core.Logging.ConfigurationLogger): writes the settings
// an instance took to the trace log. Kept in this assembly (its only user).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Core.Configurations;
using ILog = global::Common.Logging.ILog;

namespace Ellavan.Spa.Core.Logging
{
    internal static class ConfigurationLogger
    {
        /// <summary>The item's settings, read under the configuration's lock and logged after it is released.</summary>
        public static void Log(string displayName, IManagedObjectConfiguration configuration, ILog logger)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            var text = configuration.ExecuteWithLock(() => Describe(configuration, typeof(IManagedObjectConfiguration)));
            logger.InfoFormat(CultureInfo.InvariantCulture, "Managed Object {0} Configuration:{1}{2}", displayName, Environment.NewLine, text);
        }

        public static void LogCommonConfig(Ellavan.Spa.Services.Interfaces.CommonConfiguration commonConfiguration, ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (commonConfiguration == null)
                return;
            logger.InfoFormat(CultureInfo.InvariantCulture, "Common Configuration:{0}{1}", Environment.NewLine, Describe(commonConfiguration, commonConfiguration.GetType()));
        }

        /// <summary>One "Name: value" line per public property; collections are listed item by item.</summary>
        private static string Describe(object source, Type type)
        {
            return string.Join(Environment.NewLine, type.GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + ": " + Format(p.GetValue(source, null))));
        }

        private static string Format(object value)
        {
            if (value is string || !(value is IEnumerable items))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return "[" + string.Join(", ", items.Cast<object>().Select(i => Convert.ToString(i, CultureInfo.InvariantCulture))) + "]";
        }
    }
}
