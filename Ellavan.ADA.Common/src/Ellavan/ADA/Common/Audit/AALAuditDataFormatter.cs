namespace Ellavan.ADA.Common.Audit
{
    using static Exchange2010.AALChecker;
    using static Exchange2010.EcrPowerShell;
    using Logging;
    using Ellavan.Auditing.Services;
    using EllavanLogging = Ellavan.Auditing.Services.EllavanLogging;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// The class presents Admin Audit Log warnings as strings.
    /// </summary>
    public class AALAuditDataFormatter : AALBaseDataFormatter
    {
        /// <summary>
        /// Value of the excluded cmdlets setting that is taken to mean the cmdlet could not be
        /// read; it never produces a warning.
        /// </summary>
        readonly string AALCmdletUnavailableValue = string.Empty;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AALAuditDataFormatter"/> class.
        /// </summary>
        /// <param name="warningsBuilder">The warnings builder.</param>
        public AALAuditDataFormatter(IAALSettingsWarningBuilder warningsBuilder)
            : base(warningsBuilder)
        {
        }

        #endregion

        #region InternalMethods

        /// <summary>
        /// Formats the warnings.
        /// </summary>
        /// <param name="aalConfig">The Admin Audit Log config.</param>
        /// <param name="fqdn">The FQDN server name.</param>
        /// <returns>The collection of warning strings.</returns>
        public override IList<EllavanLogging.ServiceRecord> FormatWarnings(AdminAuditLogConfig aalConfig, string fqdn)
        {
            var result = new List<EllavanLogging.ServiceRecord>();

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
        protected override void ProcessAdminAuditLogExcludedCmdlets(AdminAuditLogConfig aalConfig, string fqdn, List<EllavanLogging.ServiceRecord> result)
        {
            // A warning is added only when the excluded list differs from the default and was
            // actually read.
            if (!AALParamConfig.EqualStringAsList(aalConfig.AdminAuditLogExcludedCmdlets, aalConfigDefault.AdminAuditLogExcludedCmdlets) &&
                aalConfig.AdminAuditLogExcludedCmdlets != AALCmdletUnavailableValue)
            {
                var changeProviderType = ChangeProviderType.SilentAutoAudit;
                result.Add(new EllavanLogging.ServiceRecord(warningsBuilder.GetAdminAuditLogExcludedCmdletsParameterWarning(), fqdn, EllavanLogging.Status.Failure, changeProviderType.ToString()));
                // Unlike the base class, the trace holds the warning text rather than the file
                // path.
                Trace.TraceWarning(warningsBuilder.GetAdminAuditLogExcludedCmdletsParameterWarning());
            }
        }
        #endregion
    }
}
