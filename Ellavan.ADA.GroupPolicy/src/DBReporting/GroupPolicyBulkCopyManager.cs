/*
 * Serves the Group Policy product's side of the session database. Queries, deletes and
 * initialization are forwarded to one BulkCopyManagerGPO built in the constructor, tagged with
 * ProductInfo.GroupPolicyProductId where the call takes one. Uploads instead create a new
 * SnapshotProcessorGPO for each scope, using the scope's Name as the domain name. That processor
 * reads the snapshot folder and writes it in batches through the same bulk copy manager, so all
 * work shares one connection string and impersonator.
 */
using Ellavan.Common.Services.Impersonation;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Data.Common;
using ReportingSettings = Ellavan.ADA.Common.ReportingSettings;

namespace Ellavan.ADA.GroupPolicy.DBReporting
{
    public class GroupPolicyBulkCopyManager : SitDatabaseManager
    {
        private readonly BulkCopyManagerGPO bulkCopyManager;

        public GroupPolicyBulkCopyManager(CommonContainerConfiguration configuration)
        {
            // The configuration is converted first because both the connection string and the SQL
            // credentials come from the reporting settings, while the container name and
            // configuration Id are passed separately.
            ReportingSettings reportingSettings = ReportingSettingsConverter.ConvertFromCommonContainerConfiguration(configuration);
            this.bulkCopyManager = CreateBulkManager(configuration.AuditSystemSettings.ContainerName, configuration.Id, reportingSettings);
        }

        #region IDatabaseManager

        public override DateTime GetZeroSessionDateTime()
        {
            var zeroSession = this.bulkCopyManager.GetZeroSessionDateTime(ProductInfo.GroupPolicyProductId);
            return zeroSession;
        }

        public override IList<IConfRepSession> GetAvailableSessionsDateTime()
        {
            var sessions = this.bulkCopyManager.GetAvailableSessionsDateTime(ProductInfo.GroupPolicyProductId);
            List<IConfRepSession> returnSessions = new List<IConfRepSession>();
            // Each returned date becomes a ConfRepSession holding only its SessionDate; an empty
            // date list yields an empty result.
            sessions.ForEach(d => returnSessions.Add(new ConfRepSession { SessionDate = d }));
            return returnSessions;
        }

        public override void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null)
        {
            this.bulkCopyManager.DeleteSession(session, ProductInfo.GroupPolicyProductId);
        }

        public override void DeleteZeroSession()
        {
            this.bulkCopyManager.DeleteZeroSession(ProductInfo.GroupPolicyProductId);
        }

        public override void UploadSession(IEnumerable<SessionInfo> sessions, DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
        {
            // Each SessionInfo is uploaded in order through the overload below, passing its scope
            // settings and snapshot path with the shared currentSession flag.
            foreach (SessionInfo sessionInfo in sessions)
            {
                this.UploadSession(
                    sessionInfo.ScopeSettings, 
                    sessionInfo.Snapshot, session, 
                    currentSession, 
                    cancellationToken);
            }
        }

        /// <summary>
        /// Uploads with currentSession false, so objects stored from this path are not marked as
        /// zero-session.
        /// </summary>
        public override void UploadSession(ScopeCommonSettings item, string sessionFilePath, ICancellationToken cancellationToken = null)
        {
            var domainName = item.Name;
            SnapshotProcessorGPO uploadProcessor =
                new SnapshotProcessorGPO(domainName, this.bulkCopyManager, cancellationToken);
            uploadProcessor.SnapshotToDatabase(sessionFilePath,false);
        }

        public override void UploadSession(ScopeCommonSettings item, string sessionFilePath, DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
        {
            var domainName = item.Name;
            SnapshotProcessorGPO uploadProcessor = new SnapshotProcessorGPO(domainName, this.bulkCopyManager, cancellationToken);
            uploadProcessor.SnapshotToDatabase(sessionFilePath, currentSession);
        }

        public override bool ItemZeroSessionExists(string itemName)
        {
            var result = this.bulkCopyManager.IfItemZeroSessionExists(ProductInfo.GroupPolicyProductId, itemName);
            return result;
        }

        public override bool ZeroSessionExists()
        {
            var result = this.bulkCopyManager.IfZeroSessionExists(ProductInfo.GroupPolicyProductId);
            return result;
        }

        public override void InitializeDatabaseStoringSession()
        {
            this.bulkCopyManager.InitializeDatabaseStoringSession();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Pairs the connection string built from the reporting settings with an impersonator for
        /// the stored user name, password and Windows-authentication flag; the container name goes
        /// in as the connection string name and the configuration Id as the rule id.
        /// </summary>
        private static BulkCopyManagerGPO CreateBulkManager(string connectionStringName, Guid ruleId, ReportingSettings reportingSetting)
        {
            string connectionString = DatabaseManager.CreateConnectionString(reportingSetting);
            BulkCopyManagerGPO bulkCopyManager = new BulkCopyManagerGPO(connectionString, connectionStringName, ruleId, ImpersonationFactory.CreateSqlImpersonator(reportingSetting.UserName, reportingSetting.Password, reportingSetting.WindowsAuthentication));
            return bulkCopyManager;
        }

        #endregion
    }
}
