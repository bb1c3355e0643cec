/*
 * Defines the host's configuration section, which holds an optional logger element and an optional
 * errors-throttling element. It also formats a readable report of the loaded values for tracing.
 * The report uses null-conditional access throughout, so a null handler or a missing element
 * prints blank values instead of throwing.
 */
using System;
using System.Configuration;

namespace SqlaServiceHost.Configuration
{
    internal sealed class ConfigSectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("loggerConfiguration", IsRequired = false)]
        public LoggerConfigElement LoggerConfiguration
        {
            get
            {
                return (LoggerConfigElement)this["loggerConfiguration"];
            }
            set
            {
                this["loggerConfiguration"] = value;
            }
        }

        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ThrottlingElement ErrorsThrottling
        {
            get
            {
                return (ThrottlingElement)this["errorsThrottling"];
            }
            set
            {
                this["errorsThrottling"] = value;
            }
        }

        /// <summary>
        /// Indents in five-space steps: headings one step, settings two, and trace sources three.
        /// Example: a logFile named Sql with level Warning adds fifteen spaces and "Sql : Warning",
        /// then a blank line. The blank line appears because the newline delimiter is appended
        /// before AppendLine adds its own.
        /// </summary>
        public static string BuildReport(ConfigSectionHandler handler)
        {
            // 5 sepatates that tabulation is 5 white spaces
            const string tabulation = "     ";

            var delimeter = Environment.NewLine;

            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Loaded configuration following :");
            stringBuilder.AppendLine(tabulation + "Error Throttling settings: ");
            // The value printed under the ItemLogMessageThreshold label is the element's
            // ThrottlingInterval.
            stringBuilder.AppendLine(string.Format(@"{0}{1}ItemLogMessageThreshold : {2}", tabulation, tabulation, handler?.ErrorsThrottling?.ThrottlingInterval));
            stringBuilder.AppendLine(tabulation + "Logger settings: ");

            stringBuilder.AppendLine(tabulation + tabulation + "defaultlevel : " + handler?.LoggerConfiguration?.Level);
            stringBuilder.AppendLine(string.Format(@"{0}{1}LogSize : {2}", tabulation, tabulation, handler?.LoggerConfiguration?.LogSize));
            stringBuilder.AppendLine(string.Format(@"{0}{1}Files count : {2}", tabulation, tabulation, handler?.LoggerConfiguration?.FilesCount));
            stringBuilder.AppendLine(tabulation + tabulation + "Trace source levels: ");

            // Skipped when the handler, the logger element or its collection is null.
            if (handler?.LoggerConfiguration?.LogFiles != null)
            {
                foreach (LogFileElement logFile in handler.LoggerConfiguration.LogFiles)
                {
                    stringBuilder.AppendLine(tabulation + tabulation + tabulation + logFile.Name + " : " + logFile.Level + delimeter);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
