using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.FSA.ConfigSetupAction;
using FSCRLib.ConfServer;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P091FsaConfigSetupActionTests : AuditCoreTestBase
    {
        static readonly Guid OtherSystem = new Guid("{08df2cf9-1007-4c28-8afc-e926daf62673}");

        static string SettingsPath(Guid managedObject, Guid system) =>
            ConfigServerNames.ManagedObjectsPath + @"\" + managedObject.ToString("N") + @"\AuditedSystems\" + system.ToString("N") + @"\CollectorSettings";

        /// <summary>A managed object with one audited system whose CollectorSettings hold the two flags.</summary>
        static Guid AddManagedObject(Guid system, bool dacl, bool daclWithShare)
        {
            var id = Guid.NewGuid();
            var store = ConfigServerFactory.GetInstance();
            var mo = ACNodeFactory.CreateNode(ConfigServerNames.ManagedObjectsPath + @"\" + id.ToString("N"), ConfigServerNames.ManagedObjectNodeType);
            var settings = mo.AddChild("AuditedSystems").AddChild(system.ToString("N"), ConfigServerNames.AuditSystemNodeType).AddChild("CollectorSettings");
            settings.SetAttribute("DaclReporting", dacl);
            settings.SetAttribute("DaclWithShareLevelReporting", daclWithShare);
            settings.SetAttribute("Other", "kept");
            store.Store(mo, EnumStoreMode.Create);
            return id;
        }

        static IACNode Settings(Guid managedObject, Guid system) =>
            ConfigServerFactory.GetInstance().RetrieveByPath(SettingsPath(managedObject, system));

        [Fact]
        public void Upgrade_FromVersion7_MovesDaclReportingToShareLevel_OnFsaManagedObjectsOnly()
        {
            Guid fs = CollectorConfigLoader.FileServersAuditedSystemGuid;
            Guid dacl = AddManagedObject(fs, true, false);
            Guid shareOnly = AddManagedObject(fs, false, true);
            Guid other = AddManagedObject(OtherSystem, true, false);

            Pleione.Upgrade(new Session(), "7.5.0.0");

            var migrated = Settings(dacl, fs);
            Assert.False(migrated.GetAttributeBool("DaclReporting"));
            Assert.True(migrated.GetAttributeBool("DaclWithShareLevelReporting"));
            Assert.Equal("kept", migrated.GetAttributeString("Other"));
            Assert.False(Settings(shareOnly, fs).GetAttributeBool("DaclWithShareLevelReporting"));
            Assert.True(Settings(other, OtherSystem).GetAttributeBool("DaclReporting"));
        }

        [Fact]
        public void Upgrade_FromVersion8_LeavesSettingsAlone()
        {
            Guid fs = CollectorConfigLoader.FileServersAuditedSystemGuid;
            Guid dacl = AddManagedObject(fs, true, false);

            Pleione.Upgrade(new Session(), "8.0.1");

            Assert.True(Settings(dacl, fs).GetAttributeBool("DaclReporting"));
            Assert.False(Settings(dacl, fs).GetAttributeBool("DaclWithShareLevelReporting"));
        }
    }
}
