/*
 * Lazily builds one entry per scope of each AIC-enabled configuration, pairing the scope's latest
 * AIC snapshot with the last Active Directory snapshot file found in the same repository
 * directory. The list is built on the first read of Configurations, or again whenever Load is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicRepositoryConfiguration : AicConfiguration
    {
        private List<AicScopeConfiguration> _configurations;
        private readonly IAicSettingsReader _aicSettingsReader;
        
        public AicRepositoryConfiguration(IAicSettingsReader aicSettingsReader, AicConnectionSettings aicConnectionSettings)
                : base(aicConnectionSettings)
        {
            _aicSettingsReader = aicSettingsReader;
        }

        public IReadOnlyCollection<AicScopeConfiguration> Configurations
        {
            get
            {
                if (_configurations == null)
                {
                    Load();
                }

                // AsReadOnly wraps the current list, so a wrapper returned earlier keeps showing
                // the old list after a later Load replaces it.
                return _configurations.AsReadOnly();
            }
        }

        public void Load()
        {
            // Load starts from a new list each time, so reloading replaces entries rather than
            // adding to them.
            _configurations = new List<AicScopeConfiguration>();

            // ReSharper disable once PossibleMultipleEnumeration
            foreach (var item in AicSnapshotDatabaseUploader.ReadAicEnabledConfigurations(_aicSettingsReader))
            {
                foreach (ScopeCommonSettings scopeSettings in item.ScopeCommonSettings)
                {
                    AicScopeConfiguration conf;

                    Repository rep = RepositoryFactory.CreateStaRepository(item.CommonSettings.AuditArchive, scopeSettings);
                    var manager = new AicSnapshotRepositoryManager(rep.BaseDirectory);

                    SnapshotInformation aicInfo = manager.GetLatest();

                    var info = new SnapshotInformationManager(rep.BaseDirectory, Common.ADSnapshot.GetSnapshotFileExt());
                   
                    conf = new AicScopeConfiguration
                    {
                        Enabled = item.AuditSystemSettings.Enabled,
                        Name = scopeSettings.Name,
                        AicSnapshot = aicInfo,
                        ActiveDirectorySnapshot = info.Snapshots.LastOrDefault()
                    };

                    _configurations.Add(conf);
                }            
            }
        }
    }
}
