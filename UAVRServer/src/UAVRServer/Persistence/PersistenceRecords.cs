// Missing from the tree: the records the UAVR server keeps in its files (computer registry,
// managed object state) and the provider that loads and saves them, written from their callers
// (GlobalComputerRegistry, ManagedObjectCollection, ManagedObject, MainService).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVR.Common;
using UAVR.Tasks.Reporting;
using UAVR.Tasks.SessionRetention;
using UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.Ownership;
using UAVRServer.Tasks.SessionReplication;

namespace UAVRServer.Persistence
{
    /// <summary>
    /// Loads and saves a list of records as one XML file; a missing file is an empty list. Saves of
    /// one file (from any thread) take turns.
    /// </summary>
    public class DefaultPersistanceProvider<T> : IPersistenceProvider<T>
    {
        static readonly Dictionary<string, object> FileLocks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        readonly ILogger logger;
        readonly string fileName;

        public DefaultPersistanceProvider(ILogger logger, string fileName)
        {
            this.logger = logger;
            this.fileName = fileName;
        }

        /// <summary>A file that can't be read is logged and counts as empty.</summary>
        public List<T> Load()
        {
            if (!File.Exists(fileName))
                return new List<T>();
            try
            {
                using (var stream = File.OpenRead(fileName))
                    return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream);
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Unable to read '{0}'", fileName), e);
                return new List<T>();
            }
        }

        /// <summary>Writes a new file and then replaces the old one, so a failed write leaves the old one.</summary>
        public void Save(List<T> data)
        {
            object fileLock;
            lock (FileLocks)
                if (!FileLocks.TryGetValue(Path.GetFullPath(fileName), out fileLock))
                    FileLocks[Path.GetFullPath(fileName)] = fileLock = new object();

            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                var temporary = fileName + ".tmp";
                using (var stream = File.Create(temporary))
                    new XmlSerializer(typeof(List<T>)).Serialize(stream, data);
                if (File.Exists(fileName))
                    File.Delete(fileName);
                File.Move(temporary, fileName);
            }
        }
    }

    /// <summary>The settings an agent was installed with.</summary>
    [Serializable]
    public class InstallInfoRecord
    {
        public SecuredAccount Account;
        public string ComputerName;
    }

    /// <summary>One computer of the registry: its owners in queue order, its agent state and installation.</summary>
    [Serializable]
    public class SharedComputerRegistryRecord
    {
        public string UniqID;
        public string ComputerSource;
        public List<OwnerRecord> Owners = new List<OwnerRecord>();
        public InstallInfoRecord InstallInfoRecord = new InstallInfoRecord();
        public AgentStateRecord AgentState = new AgentStateRecord();
        public InstallationState InstallationState;

        public SharedComputerRegistryRecord()
        {
        }

        public SharedComputerRegistryRecord(string uniqId, Owner<ComputerSettings>[] owners, ComputerSettings installSettings, AgentState state)
        {
            UniqID = uniqId;
            Owners = owners.Select(x => new OwnerRecord
            {
                Name = x.OwnerName,
                Account = x.Data?.Account,
                ComputerName = x.Data?.ComputerName,
                SourceType = x.Data?.SourceType ?? default(ComputerCollectionManagement.Interfaces.ComputerSourceType)
            }).ToList();
            InstallInfoRecord = new InstallInfoRecord { Account = installSettings?.Account, ComputerName = installSettings?.ComputerName };
            AgentState = new AgentStateRecord
            {
                LastConnectionTime = state.LastConnectionTime,
                LastConfigurationUpdateTime = state.LastConfigurationUpdateTime,
                LastSessionDownloadTime = state.LastSessionDownloadTime
            };
            InstallationState = state.InstallationState;
        }

        public AgentState GetAgentState() => new AgentState
        {
            UniqId = UniqID,
            ComputerName = InstallInfoRecord?.ComputerName,
            LastConnectionTime = AgentState?.LastConnectionTime,
            LastConfigurationUpdateTime = AgentState?.LastConfigurationUpdateTime,
            LastSessionDownloadTime = AgentState?.LastSessionDownloadTime,
            InstallationState = InstallationState ?? new InstallationState()
        };
    }

    /// <summary>The task state of one managed object.</summary>
    [Serializable]
    public class ManagedObjectPersistenceRecord
    {
        public string Name;
        public RetentionState RetentionState = new RetentionState();
        public ReporterState ReportState = new ReporterState();
        public SRSReplicationState SRSReplicationState = new SRSReplicationState();

        public ManagedObjectPersistenceRecord()
        {
        }

        public ManagedObjectPersistenceRecord(string name, RetentionState retentionState, ReporterState reportState, SRSReplicationState replicationState)
        {
            Name = name;
            RetentionState = retentionState;
            ReportState = reportState;
            SRSReplicationState = replicationState;
        }
    }
}
