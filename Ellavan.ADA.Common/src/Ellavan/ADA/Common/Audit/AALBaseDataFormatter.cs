namespace Ellavan.ADA.Common.Audit
{
    using static Exchange2010.AALChecker;
    using static Exchange2010.EcrPowerShell;
    using Logging;
    using Ellavan.Auditing.Services;
    using EllavanLogging = Ellavan.Auditing.Services.EllavanLogging;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Compares a server's Admin Audit Log settings with the values of a newly made
    /// AdminAuditLogConfig and adds one failure record per mismatch.
    /// </summary>
    public class AALBaseDataFormatter
    {
        protected IAALSettingsWarningBuilder warningsBuilder;
        /// <summary>
        /// Default values come from a fresh AdminAuditLogConfig; every check compares against
        /// these.
        /// </summary>
        protected AdminAuditLogConfig aalConfigDefault = new AdminAuditLogConfig();

        public AALBaseDataFormatter(IAALSettingsWarningBuilder warningsBuilder)
		{
            this.warningsBuilder = warningsBuilder;
		}

        /// <summary>
        /// Formats the warnings as string collection.
        /// </summary>
        /// <param name="servers">The warnings.</param>
        /// <returns>The collection of warning strings.</returns>
        public virtual IList<string> FormatStringWarnings(IDictionary<string, List<AALParamConfig>> servers)
        {
            // Keeps only the message text of each record, in the same order.
            return FormatWarnings(servers).Select(w => w.Message).ToList();
        }

        /// <summary>
        /// Formats the warnings as a collection of Service Records.
        /// </summary>
        /// <param name="servers">The warnings.</param>
        /// <returns>The collection of warning strings.</returns>
        public virtual IList<EllavanLogging.ServiceRecord> FormatWarnings(IDictionary<string, List<AALParamConfig>> servers)
        {
            var result = new List<EllavanLogging.ServiceRecord>();

            foreach (var kvp in servers)
            {
                var fqdn = kvp.Key;

                foreach (var aalParamConfig in kvp.Value)
                {
                    // Each server can hold several configurations, and each one is checked and its
                    // records added.
                    Trace.TraceInformation("Processing the following mailbox server: {0}", fqdn);
                    // Calls the virtual single-config overload, so a subclass's choice of checks
                    // applies here too.
                    result.AddRange(FormatWarnings(aalParamConfig.aalConfig, fqdn));
                }
            }

            return result;
        }

        /// <summary>
        /// Formats the warnings.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <returns>The collection of warning strings.</returns>
        public virtual IList<EllavanLogging.ServiceRecord> FormatWarnings(AdminAuditLogConfig aalConfig, string fqdn)
        {
            var result = new List<EllavanLogging.ServiceRecord>();

            // Records appear in this order, one per failed check, so a config can yield up to six.
            ProcessAdminAuditLogEnabled(aalConfig, fqdn, result);
            ProcessAdminAuditLogAgeLimit(aalConfig, fqdn, result);
            ProcessAdminAuditLogVerbose(aalConfig, fqdn, result);
            ProcessAdminAuditLogCmdlets(aalConfig, fqdn, result);
            ProcessAdminAuditLogParameters(aalConfig, fqdn, result);
            ProcessAdminAuditLogExcludedCmdlets(aalConfig, fqdn, result);

            return result;
        }

        /// <summary>
        /// Processes the Admin Audit Log Excluded cmdlets
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogExcludedCmdlets(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // The excluded list is compared as a list; any difference from the default gives a
            // warning, including a value that could not be read.
            if (!AALParamConfig.EqualStringAsList(aalConfig.AdminAuditLogExcludedCmdlets, aalConfigDefault.AdminAuditLogExcludedCmdlets))
            {
                var path = Application.StartupPath + @"\Data\ListOfDisabledCommands.txt";
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogExcludedCmdletsParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                // Only the file path is traced here, not the warning text.
                Trace.TraceWarning(path);
            }
        }

        /// <summary>
        /// Processes the Admin Audit Log cmdlets.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogCmdlets(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // No warning when the value equals the default or lists the default among its
            // comma-separated items.
            if (aalConfig.AdminAuditLogCmdlets != aalConfigDefault.AdminAuditLogCmdlets &&
                !IsContainsDefaultValue(aalConfig.AdminAuditLogCmdlets, aalConfigDefault.AdminAuditLogCmdlets))
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogCmdletsParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogCmdletsParameterWarning());
            }
        }

        /// <summary>
        /// Processes the Admin Audit Log parameters.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogParameters(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // Same rule as cmdlets: equal to the default, or listing it as one item, means no
            // warning.
            if (aalConfig.AdminAuditLogParameters != aalConfigDefault.AdminAuditLogParameters &&
                !IsContainsDefaultValue(aalConfig.AdminAuditLogParameters, aalConfigDefault.AdminAuditLogParameters))
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogParametersParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogParametersParameterWarning());
            }
        }

        /// <summary>
        /// Processes the Admin Audit Log log-level.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogVerbose(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // A missing log level is not reported; any other value except "verbose", in any case,
            // gives a warning.
            if (aalConfig.LogLevel != null && aalConfig.LogLevel.ToLower() != "verbose")
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogVerboseParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogVerboseParameterWarning());
            }
        }

        /// <summary>
        /// Processes the Admin Audit Log age limit.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogAgeLimit(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // Only a limit shorter than the default is reported; the message quotes the default,
            // not the server's value.
            if (aalConfig.AdminAuditLogAgeLimit < aalConfigDefault.AdminAuditLogAgeLimit)
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogAgeLimitParameterWarning(aalConfigDefault.AdminAuditLogAgeLimit), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogAgeLimitParameterWarning(aalConfigDefault.AdminAuditLogAgeLimit));
            }
        }

        /// <summary>
        /// Processes the Admin Audit Log enabled parameter.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <param name="result">The list of Service Records to append to.</param>
        protected virtual void ProcessAdminAuditLogEnabled(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // Any difference in the enabled flag from the default gives a warning.
            if (aalConfig.AdminAuditLogEnabled != aalConfigDefault.AdminAuditLogEnabled)
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogEnabledParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogEnabledParameterWarning());
            }
        }

        /// <summary>
        /// True when a comma-separated item matches the default exactly; null or empty input gives
        /// false.
        /// </summary>
        private bool IsContainsDefaultValue(string inputValue, string defaultValue)
        {
            if (!string.IsNullOrEmpty(inputValue))
            {
                try
                {
                    // Matching is case-sensitive and items are not trimmed, so "a, b" holds " b"
                    // rather than "b".
                    return inputValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Contains(defaultValue);
                }
                catch (Exception exc)
                {
                    // A failure is traced and treated as "not found", so the caller still reports
                    // a warning.
                    Trace.TraceWarning("Can't convert value '{0}'. Exception: {1}", inputValue, exc.ToString());
                }
            }
            return false;
        }
    }
}
