using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 028's LicenseVerifier as a container run (030) meets it: an enabled container with no licence,
    /// or with an expired one, is refused before any scope runs. No valid licence is made here.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P028LicenseHelperTests : AuditCoreTestBase
    {
        readonly Guid _container = Guid.NewGuid(), _system = Guid.NewGuid();

        sealed class ContainerRun : ContainerWorkflowExecutionManager
        {
            public bool Refused, Ran;
            public Exception Error;
            public ContainerRun(Guid container, Guid system, string statusDirectory)
                : base(container, system, "Test", statusDirectory, TimeSpan.FromMinutes(1)) { }
            protected override void OnLicenseExpired() => Refused = true;
            protected override void OnComponentsCreating() => Ran = true;
            protected override void LogError(Exception exception, string scopeName) => Error = exception;
        }

        static void Store(string path, string nodeType, params object[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path);
            node.NodeType = nodeType;
            for (int i = 0; i < attributes.Length; i += 2)
            {
                if (attributes[i + 1] is bool b) node.SetAttribute((string)attributes[i], b);
                else if (attributes[i + 1] is int n) node.SetAttribute((string)attributes[i], n);
                else node.SetAttribute((string)attributes[i], (string)attributes[i + 1]);
            }
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
        }

        /// <summary>An enabled container of the audited system, with the settings its run loads.</summary>
        ContainerRun EnabledContainer()
        {
            string containerPath = ConfigServerNames.ManagedObjectsPath + @"\" + _container.ToString("N");
            Store(containerPath, ConfigServerNames.ManagedObjectNodeType, ConfigServerNames.ContainerEnabled, true);
            Store(containerPath + @"\AuditedSystems\" + _system.ToString("N"), ConfigServerNames.AuditSystemNodeType, ConfigServerNames.Enabled, true);
            Store(containerPath + @"\" + ConfigServerNames.SummaryNotificationNodeName, null);
            Store(containerPath + @"\" + ConfigServerNames.ContainerReportingSettings, null);
            Store(ConfigServerNames.CommonReportingSettingsPath, null);
            Store(ConfigServerNames.CommonAuditArchivePath, null, ConfigServerNames.AuditArchivePath, DataFolder, ConfigServerNames.AuditArchiveUseCustomAccount, false);
            Store(ConfigServerNames.ManagedObjectsPath + @"\LongTermArchive", "LongTermArchive");
            Store(ConfigServerNames.CommonEmailNotificationsPath, null, ConfigServerNames.SmtpServer, "", ConfigServerNames.PortNumber, 25,
                ConfigServerNames.SenderAddress, "", ConfigServerNames.SmtpAuthentication, false, ConfigServerNames.Ssl, false, ConfigServerNames.ImplicitSsl, false);
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\MetaInformation\Collectors\" + _system + @"\" + ConfigServerNames.ContainerReportingSettings, null, ConfigServerNames.DatabaseCollectorCode, 1);
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", null);
            return new ContainerRun(_container, _system, System.IO.Path.Combine(DataFolder, "status"));
        }

        [Fact]
        public void ContainerRun_NoLicenceInStore_IsRefusedBeforeAnyScope()
        {
            var run = EnabledContainer();
            run.Execute();

            Assert.Null(run.Error);
            Assert.True(run.Refused);
            Assert.False(run.Ran);
        }

        [Fact]
        public void ContainerRun_ExpiredLicenceInStore_IsRefused()
        {
            // The record as 035's AttributeLicenseInfo writes it; the id attribute and the
            // evaluation type are hidden names, here the decoder stand-in's numbers.
            var record = ACNodeFactory.CreateNode(Constants.LicensesNodePath + @"\AuditedSystem");
            record.SetAttribute("1481535884", _system.ToString());
            var writer = typeof(LicenseUtils).Assembly.GetType("AttributeLicenseInfo");
            var info = Activator.CreateInstance(writer, record);
            writer.GetMethod("SetCompanyName").Invoke(info, new object[] { "Contoso" });
            writer.GetMethod("SetType").Invoke(info, new object[] { "1481535565" });
            writer.GetMethod("SetExpirationDate").Invoke(info, new object[] { DateTime.Now.AddDays(-1) });
            writer.GetMethod("SetMaintenanceExpirationDate").Invoke(info, new object[] { null });
            writer.GetMethod("SetLicenseCount").Invoke(info, new object[] { 10 });
            ConfigServerFactory.GetInstance().Store(record, EnumStoreMode.CreateAll);

            var run = EnabledContainer();
            run.Execute();

            Assert.Null(run.Error);
            Assert.True(run.Refused);
            Assert.False(run.Ran);
        }
    }
}
