/*
 * Provides the static steps for moving snapshot membership into SQL. These are: picking the plan
 * configurations that have integration enabled, reading membership rows from a snapshot file,
 * inserting them through a writer, and opening that writer under the reporting credentials.
 * Reading and uploading each run inside a TimeDiagnostic scope.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System;
    using System.Collections.Generic;

    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.Common.Tracing;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.Common.Services.Impersonation;

    internal class AicSnapshotDatabaseUploader
    {
        private readonly IAicSettingsReader settings;

        public AicSnapshotDatabaseUploader(IAicSettingsReader settings)
        {
            this.settings = settings;
        }

        private IAicSettingsReader Settings
        {
            get { return this.settings; }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads every configuration under the fixed server container id and keeps those whose Id
        /// the settings reader reports as enabled. The result is a fully built list, which is empty
        /// when none match.
        /// </summary>
        public static IEnumerable<CommonContainerConfiguration> ReadAicEnabledConfigurations(IAicSettingsReader settingsReader)
        {
            ContainerConfigurationReader containerConfigurationReader = new ContainerConfigurationReader(false);
            var configurations = containerConfigurationReader.Read(new System.Guid(Auditing.AicIntegrationTool.Constants.ConfigurationServer.ServerContainerId));
            var resultConfigurations = new List<CommonContainerConfiguration>();
            foreach (var config in configurations)
            {
                if (settingsReader.IsPlanIntegrationEnabled(config.Id))
                {
                    resultConfigurations.Add(config);
                }
            }

            return resultConfigurations;
        }

        public static AicGroupMembershipData ReadMembership(string domain, SnapshotInformation info)
        {
            using (new TimeDiagnostic(TimeDiagnostics.ReadMembership))
            {
                var snapReader = new AicSnaphotMemberReader();
                // info.Name is passed as the snapshot file path, and the snapshot time becomes
                // ScanTime on the returned data.
                var data = snapReader.ConvertTo(info.Name, domain, info.TimeOfSnapshot);
                return data;
            }
        }

        public static void UploadMembership(IAicGroupMembershipSqlDataWriter sqlWriter, AicGroupMembershipData data)
        {
            using (new TimeDiagnostic(TimeDiagnostics.UploadMembership))
            {
                sqlWriter.Insert(data);
            }
        }

        public static void Open(IAicGroupMembershipSqlDataWriter sqlWriter, AicConnectionSettings connection)
        {
            // This impersonator scope covers only the Open call and is disposed right after it.
            // The Insert in UploadMembership is not wrapped by it.
            using (IImpersonator impersonator = ImpersonationFactory.CreateSqlImpersonator(connection.ReportingSettings.UserName, connection.ReportingSettings.Password, connection.ReportingSettings.WindowsAuthentication))
            {
                Action openSql = sqlWriter.Open;
                ImpersonatorInvoker.Impersonate(openSql, impersonator);
            }
        }
    }
}
