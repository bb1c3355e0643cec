/*
 * Stores the container ID, scope ID, short-term path and scope settings passed to the constructor,
 * plus two component names read from Settings.Default when each instance is created.
 */
using System;

using Ellavan.Auditing.Workflow.Interfaces;
using ScopeCommonSettings = Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings;

namespace Ellavan.ADA.Common.Validation
{
    public partial class ValidationResultChecker : IValidator
    {
        /// <summary>
        /// Protected and not readonly, so derived classes may replace these names after
        /// construction.
        /// </summary>
        protected string InitialComponentName = Settings.Default.Validation;
        protected string SummaryCollectorComponentName = Settings.Default.DailyGPMetadataCollector;
        private readonly ScopeCommonSettings scopeSettings;
        private readonly Guid containerId;
        private readonly Guid scopeId;
        private readonly string shortTermPath;

        /// <summary>
        /// The asId argument is stored as scopeId.
        /// </summary>
        public ValidationResultChecker(Guid containerId, Guid asId, string shortTermPath, ScopeCommonSettings settings)
        {
            this.containerId = containerId;
            this.scopeId = asId;
            this.shortTermPath = shortTermPath;
            scopeSettings = settings;
        }
    }
}
