using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <summary>
    /// This manager of event logs acquires list of event files to load by list of event file by servers.
    /// </summary>
    public class ConfigurationBasedEventLogManager : IEventLogManager
    {
        /// <summary>
        /// Name of the domain.
        /// </summary>
        private string m_domainName;
        /// <summary>
        /// Path to the folder with event logs.
        /// </summary>
        private string m_repositoryPath;
        /// <summary>
        /// Current state of event files by servers.
        /// </summary>
        private List<EllaVanFileByServer> m_lastSavedAdevtFiles; 

        /// <summary>
        /// Underlying event log manager.
        /// </summary>
        private IEventLogManager m_underlying_manager;


        /// <summary>
        /// Create the instance of configuration based event log manager.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="repositoryPath">Path to the folder with event files.</param>
        /// <param name="lastSavedAdevtFiles">Current state of event files by servers.</param>
        public ConfigurationBasedEventLogManager(String domainName, String repositoryPath,
                                                 List<EllaVanFileByServer> lastSavedAdevtFiles)
        {
            m_domainName =  domainName;
            m_repositoryPath = repositoryPath;
            m_lastSavedAdevtFiles = lastSavedAdevtFiles;
        }
        /// <summary>
        /// Get record entries.
        /// </summary>
        /// <returns>List of record entries.</returns>
        public IEnumerable<ELEntry> GetEntries()
        {
            // Keyed case-insensitively so one server's files under differing name case collapse to
            // a single entry, matching the case-insensitive lookups used elsewhere.
            Dictionary<string, EllaVanEventFile> eventFileHistory = new Dictionary<string, EllaVanEventFile>(StringComparer.OrdinalIgnoreCase);
            EventFileFilterByServer filterByServer = new EventFileFilterByServer(m_lastSavedAdevtFiles);
            // Fills the history as a side effect of filtering, so it is complete only after the
            // underlying entries have been fully enumerated.
            filterByServer.Matched += ( (sender, args) => UpdateHistory(eventFileHistory, args.Item) );

            // Underlying manager.
            m_underlying_manager = new TempRepositoryEventLogManager(m_domainName, m_repositoryPath, filterByServer);

            // Entries are assumed to arrive grouped by controller; the bound is recomputed only
            // when the controller name changes, so interleaved servers would re-run the lookup
            // each switch.
            EllaVanFileByServer serverBeingProcessed = null;
            DateTime lowerBoundOfTimeOfProcessing = DateTime.MinValue;
            foreach (var record in m_underlying_manager.GetEntries())
            {
                // Process next server
                if (serverBeingProcessed == null || !StringExtensions.EqualsCaseInsensitive(serverBeingProcessed.serverName, record.DomainControllerName))
                {
                    // A controller absent from the saved state, or with no saved files, keeps
                    // MinValue so every one of its entries passes.
                    lowerBoundOfTimeOfProcessing = DateTime.MinValue;
                    serverBeingProcessed = m_lastSavedAdevtFiles.FirstOrDefault(s => StringExtensions.EqualsCaseInsensitive(s.serverName, record.DomainControllerName));
                    if (serverBeingProcessed != null)
                    {
                        if (serverBeingProcessed.files.Count > 0)
                        {
                            // Only the first saved file counts, since the saved state holds one
                            // file per server after each run.
                            lowerBoundOfTimeOfProcessing = serverBeingProcessed.files.First().EndDT;
                        }
                    }
                }

                // If we didn't process yet anything to this server or current entry time is greater than the biggest time we've processed before
                // then we still need to test entry, otherwise we've already processed it. So just go through
                if ( record.m_dt >= lowerBoundOfTimeOfProcessing )
                {
                    yield return record;
                }
            }

            // Somtimes some new servers can appear thta we didn't have in last saved snapshot just because there was no events at that moment
            // but it doesn't mean that they don't have any new events. You will ask, how couldn't we have them if there were no events at that moment?
            // Becuase there was no events when we checked, but there were events right after our check. That's why needed to add here those new files to the snapshot for them
            AddUnprocessedServersToFilesCollection(eventFileHistory, m_lastSavedAdevtFiles);
        }

        /// <summary>
        /// Update the history of event files by servers.
        /// </summary>
        /// <param name="dictionary">Instance of dictionary object.</param>
        /// <param name="efile">Event file backed by file system information.</param>
        private static void UpdateHistory(IDictionary<string, EllaVanEventFile> dictionary, EllaVanEventFile efile)
        {
            EllaVanEventFile tmp;
            if ( dictionary.TryGetValue(efile.ComputerName, out tmp) )
            {
                // Keeps the file with the highest last record number per server; on a tie the
                // first one seen stays.
                if ( tmp.LastRecordNumber < efile.LastRecordNumber )
                    dictionary[efile.ComputerName] = efile;
                return;
            }

            dictionary.Add(efile.ComputerName, efile);
        }

        /// <summary>
        /// Update the collection of event files by servers.
        /// </summary>
        /// <param name="eventFilesHistory">History of event files by servers.</param>
        /// <param name="fileByServers">Latest state of event files by servers.</param>
        private static void AddUnprocessedServersToFilesCollection(IDictionary<string, EllaVanEventFile> eventFilesHistory, IList<EllaVanFileByServer> fileByServers)
        {
            var processedServerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var fileByServer in fileByServers)
            {
                EllaVanEventFile eventFile;
                if (!eventFilesHistory.TryGetValue(fileByServer.serverName, out eventFile))
                    continue;

                // Replaces the server's saved files with the single newest matched file; servers
                // with no matched file keep their old state.
                fileByServer.files.Clear();
                fileByServer.files.Add(eventFile);
                processedServerNames.Add(fileByServer.serverName);
            }

            // Any server in the history but not in the saved list is appended, so controllers seen
            // for the first time enter the saved state.
            foreach (var eventFile in eventFilesHistory)
            {
                if (processedServerNames.Contains(eventFile.Key))
                    continue;

                EllaVanFileByServer tempFileByServer = new EllaVanFileByServer(eventFile.Key);
                tempFileByServer.files.Add(eventFile.Value);
                fileByServers.Add(tempFileByServer);
            }
        }
    }
}
