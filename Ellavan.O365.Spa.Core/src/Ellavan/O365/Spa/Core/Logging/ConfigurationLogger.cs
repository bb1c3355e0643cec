/*
 * Writes a managed object's configuration to the log at info level. It logs a header naming the
 * object, then the configuration's public properties, then each collection under its own name. The
 * collections are all read inside one ExecuteWithLock call and are formatted and logged after that
 * call returns. Each collection becomes a single log entry with its items joined by newlines, and
 * the rights map is flattened into key lines followed by indented values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.UserAgent;
using Common.Logging;

namespace Ellavan.O365.Spa.Core.Logging
{
    public static class ConfigurationLogger
    {
        private static readonly string LineSeparator = Environment.NewLine;

        /// <summary>
        /// Argument checks run before anything is logged, in this order: logger, then managed
        /// object, then configuration. Any null argument throws ArgumentNullException.
        /// </summary>
        public static void LogConfiguration(IManagedObject managedObject, IManagedObjectConfiguration configuration, ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            if (managedObject == null)
                throw new ArgumentNullException(nameof(managedObject));

            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            logger.InfoFormat("Update Managed Object {0} ({1}) Configuration", managedObject.DisplayName, managedObject.Name);

            // Every collection is read within the same lock call, so the logged sections are
            // captured together. The formatting and logging below run without holding the lock.
            var snapshot = configuration.ExecuteWithLock(() => new
            {
                Configuration = configuration.Configuration,
                ExcludedItemLocations = configuration.ExcludedItemLocations.Clone(CreateStrategy.CreateNoCopy),
                SiteCollectionPatterns = configuration.SiteCollectionPatterns.Clone(CreateStrategy.CreateNoCopy),
                UserAgentPatterns = configuration.UserAgentPatterns.Clone(CreateStrategy.CreateNoCopy)
                    .Select(x => string.Format("Application: {0} Pattern: '{1}'", x.Application.Name, x.Pattern)),
                AicRightsMap = configuration.AicRightsMap.Clone(CreateStrategy.CreateNoCopy),
                ExcludedViewItemLocations = configuration.ExcludedViewItemLocations.Clone(CreateStrategy.CreateNoCopy),
                ExcludedAccounts = configuration.ExcludedAccounts.Clone(CreateStrategy.CreateNoCopy),
                ExcludedEventLogIds = configuration.ExcludedEventLogIds.Clone(CreateStrategy.CreateNoCopy)
            });

            var @object = snapshot.Configuration;

            LogConfigurationPublicProperty(@object, logger);
            Log(snapshot.ExcludedItemLocations, "ExcludedItemLocations", logger);
            Log(snapshot.SiteCollectionPatterns, "SiteCollectionPatterns", logger);
            Log(snapshot.ExcludedViewItemLocations, "ExcludedViewItemLocations", logger);
            Log(snapshot.ExcludedAccounts, "ExcludedAccounts", logger);
            Log(snapshot.UserAgentPatterns, "UserAgentPatterns", logger);
            Log(Concat(snapshot.AicRightsMap), "AicRightsMap", logger);
            // Invariant culture keeps the numeric ids formatted the same whatever the machine's
            // locale is.
            Log(snapshot.ExcludedEventLogIds.Select(x => x.ToString(CultureInfo.InvariantCulture)), "ExcludedEventLogIds", logger);
        }

        /// <summary>
        /// Joins the values with the platform newline. An empty collection yields an empty string,
        /// which the string overload logs as a single space.
        /// </summary>
        private static void Log(IEnumerable<string> values, string name, ILog logger)
        {
            Log(string.Join(LineSeparator, values.ToArray()), name, logger);
        }

        /// <summary>
        /// For key A with values x and y, this produces the lines "A", "    x" and "    y", each
        /// ending in a newline. An empty map yields "".
        /// </summary>
        private static string Concat(Dictionary<AicRightsMappingSource, HashSet<string>> map)
        {
            var stringBuilder = new StringBuilder();

            foreach (var pair in map)
            {
                stringBuilder.AppendLine(pair.Key.ToString());

                foreach (var value in pair.Value)
                {
                    stringBuilder.AppendLine("    " + value);
                }
            }

            return stringBuilder.ToString();
        }

        private static void Log(string value, string name, ILog logger)
        {
            // A non-empty value starts on the line after "name:". A null or empty value is printed
            // as "name: ", so the heading still appears.
            logger.InfoFormat(CultureInfo.InvariantCulture, "{0}:{1}", name, string.IsNullOrEmpty(value) ? " " : LineSeparator + value);
        }

        private static void LogConfigurationPublicProperty(Configuration configuration, ILog logger)
        {
            // Passes the runtime type of the configuration rather than its declared type, and logs
            // the result under the name "Value".
            Log(ReflectionLogger.GetObjectPublicPropertiesDescription(configuration, configuration.GetType()), "Value", logger);
        }
    }
}
