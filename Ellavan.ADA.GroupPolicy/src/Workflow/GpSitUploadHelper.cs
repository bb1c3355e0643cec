/*
 * Decides whether the group policy zero session has to be uploaded again for a container. It can
 * also report which scopes lack their own zero session. It first checks the reporting database
 * version. It then asks a bulk copy manager built for the container about zero sessions for each
 * scope and for the product. Finally it falls back to each scope's registry settings.
 */
using System.Linq;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using Ellavan.ADA.Common;
    using System.Collections.Generic;

    public class GpSitUploadHelper
    {
        /// <summary>
        /// scopesNotInSession may be null, in which case only the return value is computed. When it
        /// is given, it is cleared before anything else, so it is left empty if a later step
        /// throws.
        /// </summary>
        public static bool ZeroSessionNeedsToBeReuploaded(CommonContainerConfiguration configuration, int productId, ref List<ScopeCommonSettings> scopesNotInSession)
        {
            scopesNotInSession?.Clear();

            // Runs before the bulk copy manager is created, so the version check comes before any
            // session query.
            ValidateDatabaseVersion(configuration);

            var bulkCopyManager = GPSitHelper.CreateBulkCopyManager( configuration.ReportingSettings, configuration.AuditSystemSettings.ContainerName, configuration.Id );
            // Adds each scope for which the bulk copy manager reports no item zero session for
            // this product.
            scopesNotInSession?.AddRange(configuration.ScopeCommonSettings.Where(c =>
                                                                                 !bulkCopyManager.IfItemZeroSessionExists(productId, c.Name)));

            // If the product has no zero session, a reupload is always required. Otherwise one is
            // required only when a scope's registry has SessionImportGPWasAlwaysSwitchedOn equal
            // to 0. For example, scopes with values 1, 0 and 1 give true.
            if (!bulkCopyManager.IfZeroSessionExists(productId))
                return true;
            {
                // Require only if registry is empty
                var registries = new List<DatabaseSettingsMO>();
                // With no scopes, the list stays empty and the method returns false.
                foreach (var item in configuration.ScopeCommonSettings)
                {
                    var registry = new DatabaseSettingsMO( item.Name );
                    if( registry.SessionImportGPWasAlwaysSwitchedOn == 0 )
                        registries.Add( registry );
                }
                

                return registries.Any();
            }
        }

        private static void ValidateDatabaseVersion(CommonContainerConfiguration configuration)
        {
            var reportingSettings = configuration.ReportingSettings;
            // The SecureString password is converted to a plain string for this check.
            DatabaseValidator.ValidateDatabaseVersion(
                reportingSettings.SqlServerInstance,
                reportingSettings.Database,
                reportingSettings.WindowsAuthentication,
                reportingSettings.UserName,
                SecureStringServices.SecureStringToString(reportingSettings.Password),
                configuration.CommonSettings.Meta.DatabaseVersion);
        }
    }
}
