namespace Ellavan.O365.Teams.Collector.AzureAD
{
    using System;
    using System.Collections.Generic;

    using AuditCore;

    using Common;
    using Common.Licenses;
    using Common.Logging;
    using Common.Logging.HealthLog;

    /// <summary>
    /// SIT implementation of requesting and obtaining snapshot based on Azure AD data, having license counters calculation
    /// embedded. License counters calculation utilizes obtained information to update licensing data.
    /// </summary>
    /// <seealso cref="Ellavan.O365.Teams.Collector.AzureAD.AzureADSitCollector" />
    /// <seealso cref="ISitCollector" />
    public class AzureADSitCollectorWithLicenseCounters : AzureADSitCollector
    {
        private readonly string planId;
        private readonly bool onlyLicenseCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureADSitCollectorWithLicenseCounters"/> class.
        /// </summary>
        /// <param name="context">The collector context.</param>
        /// <param name="workingFolder">The working folder.</param>
        /// <param name="sessionCreator">The session creator.</param>
        /// <param name="onlyLicenseCount">The value indicates that license counter is to be calculated from the sessions.</param>
        /// <param name="individuallyScheduledRun">Collector is scheduled to run separately from other scheduled activity.</param>
        public AzureADSitCollectorWithLicenseCounters(SingleItemCollectorContext context, string workingFolder, Action<Session, IEnumerable<IACNode>, IHealthLog> sessionCreator, bool onlyLicenseCount, bool individuallyScheduledRun)
            : base(context, workingFolder, sessionCreator, individuallyScheduledRun)
        {
            this.planId = context.ScopeItem.ItemId;
            this.onlyLicenseCount = onlyLicenseCount;
        }

        /// <summary>
        /// Gets the available session.
        /// </summary>
        /// <param name="checkSnapshotExists">The check snapshot exists.</param>
        /// <returns>
        /// Time of the session
        /// </returns>
        public override DateTime? GetAvailableSession(bool checkSnapshotExists)
        {
            // With onlyLicenseCount set, the snapshot-existence check is skipped and the caller's
            // checkSnapshotExists is ignored.
            DateTime? result = base.GetAvailableSession(!this.onlyLicenseCount);

            if (result != null)
            {
                // The license count is updated only when a session time is available. It is
                // fetched for that session time.
                this.HandleLicenseCount(result.Value);
            }

            return result;
        }

        /// <summary>
        /// Obtains the <see cref="Session" /> to collect.
        /// </summary>
        /// <param name="sessionTime">The time of session to collect.</param>
        public override void ObtainSession(DateTime sessionTime)
        {
            if (this.onlyLicenseCount)
            {
                // License-only mode creates the session folder but never requests or feeds the
                // snapshot objects.
                this.session = this.CreateTempSession(sessionTime);
            }
            else
            {
                base.ObtainSession(sessionTime);
            }
        }

        /// <summary>
        /// Handles the license counting.
        /// </summary>
        /// <param name="sessionTime">The session time.</param>
        private void HandleLicenseCount(DateTime sessionTime)
        {
            int? licenseCount = null;

            try
            {
                // A failure to fetch the count is logged and ends the method, so licensing data is
                // left unchanged.
                licenseCount = this.connector.GetEnabledUsersCount(sessionTime);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to obtain a license count from AAD connector", ex);

                return;
            }

            try
            {
                if (licenseCount != null)
                {
                    Logger.Warning(string.Format($"Will update the license count in the system as {licenseCount.Value}"));

                    LicenseManager licMan = new LicenseManager(ConfigServerFactory.GetInstance());

                    // The plan's licensed usage is replaced with the enabled-user total. Errors
                    // from the update are logged, not rethrown, so collection continues.
                    licMan.UpdateLicenseUsage(this.planId, licenseCount.Value);
                }
                else
                {
                    Logger.Warning("Did not obtain service user count");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to update Office365 license count", ex);
            }
        }
    }
}
