/*
 * Specializes the directory-sync manager for Group Policy. It limits the LDAP query to
 * groupPolicyContainer objects and processes native changes with GpRealTimeNativeChangesProcessor,
 * which receives the scope name, repository, logger, property storage and collection type.
 */
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Workflow;

using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common.Settings;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.Workflow 
{
    internal class GpDirSyncWorkflowManager : DirSyncWorkflowManager
    {
        private readonly DataCollectionType dataCollectionType;

        public GpDirSyncWorkflowManager(
            ActiveDirectoryCommonSettings setting, AuditSystemDirSyncCollectSettings directorySyncMatcher,
            ILogger logger, DataCollectionType dataCollectionType, string errorFileName = null)
            : base(setting, directorySyncMatcher, logger, errorFileName)
        {
            this.dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// Returns the constructor's collection type unchanged.
        /// </summary>
        private DataCollectionType GetReportType()
        {
            return this.dataCollectionType;
        }

        protected override INativeChangeProcessor GetNativeChangeProcessor(IObjectPropertiesStorage objectPropertyStorage)
        {
            return new GpRealTimeNativeChangesProcessor(
                    this.settings, this.settings.ScopeSettings.Name, this.repository, this.logger, 
                    objectPropertyStorage, this.GetReportType());
        }


        /// <summary>
        /// Only objects whose objectClass is groupPolicyContainer match this filter.
        /// </summary>
        protected override string GetLdapFilter()
        {
            return "(objectClass=groupPolicyContainer)";
        }
    }
}
