/*
 * Keeps a set of monitored computers in step with a list of discovery sources, and reports their
 * states and which sources failed. Configure first builds one impersonator per distinct account.
 * It then reads each source under that account and adds or refreshes the definitions the source
 * yields. It drops computers that are no longer listed, unless their source failed on this pass,
 * and hands the remaining set to the computer collection. The set is guarded by m_sync_root and
 * also feeds agent status snapshots and state lookups. Per-address failure flags protect computers
 * from removal, and a per-source-Id map records addresses of failed sources for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComputerCollectionManagement.Interfaces;
using Ellavan.UAVR.AuditArchive;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.Common.Impersonation;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using sessioninterfaces.ComputerCollectionTypes;
using UAVR.Common;
using UAVRServer.ManagedObjectManagement.ComputerIdentification;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.ManagedObjectManagement
{
    public class MonitoredComputers : IDisposable
    {
        #region Private fields

        private readonly ILogger m_logger;
        private readonly IComputerCollection m_computerCollection;
        private readonly IComputerIdentityProvider m_computerIdentityProvider;
        /// <summary>
        /// Each definition is stored as both key and value, so TryGetValue with a freshly built,
        /// equal definition returns the stored instance, and updates change that instance in place.
        /// </summary>
        private readonly IDictionary<ComputerDefinition, ComputerDefinition> m_managedComputerCollection = new Dictionary<ComputerDefinition, ComputerDefinition>();
        /// <summary>
        /// Maps a computer's UniqId to the source it came from; entries are added while loading and
        /// removed when a computer is dropped.
        /// </summary>
        private readonly ComputerItemMap m_computerItemMap;
        private readonly ILogWriter m_logWriter;
        private string m_managedObjectName;
        private readonly object m_sync_root = new object();
        private readonly object m_fail_items_sync_root = new object();
        /// <summary>
        /// Source Id to source address, for sources that produced an invalid identity or failed
        /// while loading; guarded by m_fail_items_sync_root.
        /// </summary>
        private readonly Dictionary<string, string> m_failedItems = new Dictionary<string, string>();
        /// <summary>
        /// Source address (from GetSourceAddr) to whether its last load failed; a true flag keeps
        /// that source's computers from being removed.
        /// </summary>
        private Dictionary<string, bool> m_sourceFailedFlag = new Dictionary<string, bool>();
        private object m_sync_root_imp = new object();
        /// <summary>
        /// Set during a load when any source failed; it decides whether computers without a
        /// ComputerSource are kept.
        /// </summary>
        private bool m_someSourceFail;
        /// <summary>
        /// One impersonator per distinct account name and clean password; it is rebuilt by
        /// CreateImpersonators and read by LoadMonitoredComputers.
        /// </summary>
        private Dictionary<SecuredAccount, Impersonator> m_securedAccounts = new Dictionary<SecuredAccount, Impersonator>(new SecuredAccountAndCleanPasswordEqualityComparer());
        #endregion

        #region Public members
        /// <summary>
        /// Seeds the managed set from the collection's current list and marks every known source
        /// address as not failed. The first Configure then only adds, refreshes or removes against
        /// this starting set.
        /// </summary>
        public MonitoredComputers(IComputerIdentityProvider computerIdentityProvider, ILogger logger, IComputerCollection computerCollection, ILogWriter logWriter, ComputerItemMap computerItemMap)
        {
            m_computerIdentityProvider = computerIdentityProvider;
            m_computerCollection = computerCollection;
            m_logger = logger;
            m_logWriter = logWriter;
            m_computerItemMap = computerItemMap;

            foreach (var computerDefinition in computerCollection.GetCurrentComputerList())
            {
                m_managedComputerCollection[computerDefinition] = computerDefinition;
                if (computerDefinition.ComputerSource != null)
                {
                    m_sourceFailedFlag[computerDefinition.ComputerSource] = false;
                }
            }
        }

        /// <summary>
        /// The name passed as context to identity lookups and to every event written to the log
        /// writer.
        /// </summary>
        public string ManagedObect
        {
            get
            {
                return m_managedObjectName;
            }
            set
            {
                m_managedObjectName = value;
            }
        }

        /// <summary>
        /// Builds the account-to-impersonator map for the given sources. An impersonator already
        /// held for an equal account (same name and clean password) is moved into the new map
        /// instead of being recreated. Sources that share an account share one impersonator.
        /// Impersonators left in the old map belong to accounts no longer used and are disposed.
        /// For example, if sources use accounts A, A and B, and the old map held A and C, the
        /// result is A (reused) and B (new), and C is disposed.
        /// </summary>
        private void CreateImpersonators(IComputerSource2[] computerSources)
        {
            lock (m_sync_root_imp)
            {
                var newSecuredAccounts = new Dictionary<SecuredAccount, Impersonator>(new SecuredAccountAndCleanPasswordEqualityComparer());

                foreach (var computerSource in computerSources)
                {
                    if (!newSecuredAccounts.ContainsKey(computerSource.Account))
                    {
                        Impersonator impersonator;
                        if (!m_securedAccounts.TryGetValue(computerSource.Account, out impersonator))
                        {
                            impersonator = new Impersonator(computerSource.Account.Domain, computerSource.Account.Username, computerSource.Account.SecurePassword, LogonUserLogonType.NewCredentials);
                        }

                        newSecuredAccounts.Add(computerSource.Account, impersonator);
                        // Removing the reused entry here means the loop below disposes only
                        // impersonators that are no longer needed.
                        m_securedAccounts.Remove(computerSource.Account);
                    }
                }

                foreach (var item in m_securedAccounts)
                {
                    if (!newSecuredAccounts.ContainsKey(item.Key))
                    {
                        item.Value.Dispose();
                    }
                }

                m_securedAccounts = newSecuredAccounts;
            }
        }

        /// <summary>
        /// Must run CreateImpersonators before loading, because LoadMonitoredComputers looks up
        /// each source's account in m_securedAccounts. Since true is passed, load exceptions
        /// propagate to the caller.
        /// </summary>
        public void Configure(IComputerSource2[] sources, IEnumerable<string> omitList)
        {
            m_logger.Debug("MonitoredComputers: Impersonator created");
            CreateImpersonators(sources);
            m_logger.Debug("MonitoredComputers: Starting update managed computer collection");
            if (!UpdateMonitoredComputerCollection(sources, true))
            {
                return;
            }

            m_logger.Debug("MonitoredComputers: finished sources check");

            ComputerDefinition[] monitoredComputers;
            // Omit-list filtering and the snapshot of keys both happen under the lock, so
            // ChangeMonitoredComputers receives a consistent array built outside the lock.
            lock (m_sync_root)
            {
                foreach (var omitName in omitList)
                {
                    foreach (var item in m_managedComputerCollection)
                    {
                        // Names are compared case-insensitively against OriginalName; for each
                        // omit name, at most the first matching computer is removed.
                        if (item.Key.ComputerIdentity.OriginalName.Equals(omitName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_logger.Debug("MonitoredComputers: from status computer list removed skipped {0}", item.Key.ComputerIdentity.OriginalName);
                            m_managedComputerCollection.Remove(item.Key);
                            // Leaving the loop right after Remove is required, because continuing
                            // to enumerate a modified Dictionary throws.
                            break;
                        }
                    }
                }

                monitoredComputers = m_managedComputerCollection.Keys.ToArray();
            }

            m_computerCollection.ChangeMonitoredComputers(monitoredComputers);

            // The warning is written only when nothing is monitored and no sources were configured
            // at all.
            if (monitoredComputers.Length == 0 && !sources.Any())
            {
                m_logWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutItemEvent(ManagedObect, StringResources.MoNotIncludeItemsToCollect));
            }

            m_logger.Debug("MonitoredComputers: Configure complete");
        }
        /// <summary>
        /// Synchronises failure flags, loads every source, then merges the result. New computers
        /// are added, existing ones refreshed, and the rest removed unless their source failed. For
        /// example, if the set holds A (source S1) and B (source S2), and the load returns only A,
        /// then B is kept if S2's flag is true and removed otherwise.
        /// </summary>
        private bool UpdateMonitoredComputerCollection(IEnumerable<IComputerSource2> newComputerSources, bool throwIfThereIsError)
        {
            PrepareSources(newComputerSources);

            List<ComputerDefinition> newComputerList;
            if (!LoadMonitoredComputers(newComputerSources, throwIfThereIsError, out newComputerList))
            {
                m_logger.Error("Failed to get audited computers list");
                return false;
            }

            // UpdateComputerInfo takes the same lock again; Monitor locks are reentrant, so the
            // nested acquisition on this thread does not block.
            lock (m_sync_root)
            {
                var currentList = new HashSet<ComputerDefinition>(m_managedComputerCollection.Keys);
                foreach (var newComputer in newComputerList)
                {
                    UpdateComputerInfo(newComputer);
                    currentList.Remove(newComputer);
                }

                // Drops from the removal candidates any computer whose source failed on this pass.
                // A computer with no ComputerSource is kept whenever any source failed.
                currentList.RemoveWhere(x =>
                {
                    if (x.ComputerSource != null)
                    {
                        return m_sourceFailedFlag.ContainsKey(x.ComputerSource) && m_sourceFailedFlag[x.ComputerSource];
                    }

                    return m_someSourceFail;
                });

                foreach (var removeComputer in currentList)
                {
                    ComputerDefinition item;
                    if (m_managedComputerCollection.TryGetValue(removeComputer, out item))
                    {
                        m_logger.Debug("MonitoredComputers: {0} removed from monitor process", item.ToString());
                        m_managedComputerCollection.Remove(removeComputer);
                        // The item-map entry is removed with the computer so that lookups by
                        // UniqId do not point to a dropped computer.
                        m_computerItemMap.Remove(removeComputer.ComputerIdentity.UniqId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Loads each source while impersonating its account. The first attempt stops at the first
        /// item error. On failure it logs a warning, refreshes the impersonator and retries in a
        /// mode that records per-item errors and skips those items instead of throwing. The finally
        /// block always undoes impersonation for that source.
        /// </summary>
        private bool LoadMonitoredComputers(IEnumerable<IComputerSource2> computerSources, bool throwIfThereIsError, out List<ComputerDefinition> newComputerList)
        {
            newComputerList = new List<ComputerDefinition>();
            // Reset for each load so that only failures from this pass protect computers that have
            // no source.
            m_someSourceFail = false;
            try
            {
                foreach (IComputerSource2 computerSource in computerSources)
                {
                    Impersonator impersonator = m_securedAccounts[computerSource.Account];
                    List<ComputerDefinition> tmpComputerList = new List<ComputerDefinition>();
                    try
                    {
                        impersonator.Impersonate();
                        // The loader is a lazy iterator, so AddRange is what actually runs it;
                        // enumeration has to happen here, while impersonation is active.
                        tmpComputerList.AddRange(LoadMonitoredComputers(computerSource, true));
                    }
                    catch (Exception e)
                    {
                        m_logger.Warning(string.Format(StringResources.FailGetAuditedComputersListUsingAcc, computerSource.Account.AccountName, computerSource.DiscoveryObject, e));
                        impersonator.Undo();
                        impersonator.Refresh();
                        impersonator.Impersonate();
                        // Items gathered before the first attempt failed are discarded, so the
                        // retry does not add duplicates.
                        tmpComputerList.Clear();
                        tmpComputerList.AddRange(LoadMonitoredComputers(computerSource));
                    }
                    finally
                    {
                        impersonator.Undo();
                    }

                    newComputerList.AddRange(tmpComputerList);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception that gets past the per-source handling ends the whole load: it is
                // rethrown when requested, otherwise logged and reported as false.
                if (throwIfThereIsError)
                {
                    throw;
                }

                m_logger.Error(string.Format(StringResources.FailGetAuditedComputersList, ex));
                return false;
            }
        }

        /// <summary>
        /// The retry path runs the iterator without rethrowing item errors. If enumeration itself
        /// fails, whatever was collected is kept, the error is reported, and the source address is
        /// marked failed so its computers are not removed.
        /// </summary>
        private IEnumerable<ComputerDefinition> LoadMonitoredComputers(IComputerSource2 computerSource)
        {
            var computerList = new List<ComputerDefinition>();
            try
            {
                foreach (var newComputerDefinition in LoadMonitoredComputers(computerSource, false))
                {
                    computerList.Add(newComputerDefinition);
                }
            }
            catch (Exception e)
            {
                var sourceAddr = GetSourceAddr(computerSource.DiscoveryObject.Source);
                InvolveInErr(computerSource, e);
                m_sourceFailedFlag[sourceAddr] = true;
                m_someSourceFail = true;
            }

            return computerList;
        }

        /// <summary>
        /// Lazy iterator over one source's items. Each item becomes a ComputerDefinition tagged
        /// with the source address, identified through the identity provider, and recorded in the
        /// item map. An item whose step throws is not yielded. The code after the loop runs only if
        /// the caller enumerates to the end.
        /// </summary>
        private IEnumerable<ComputerDefinition> LoadMonitoredComputers(IComputerSource2 computerSource, bool throwIfThereIsError)
        {
            var abaddr = GetSourceAddr(computerSource.DiscoveryObject.Source);
            var computerSourceId = computerSource.Id;
            bool sourceFailed = false;
            m_logger.Debug("MonitoredComputers: start getting computer list from {0} (ID:{1}), type is {2}, source is {3}", ManagedObect, abaddr, computerSource.Type.ToString(), computerSource.DiscoveryObject.ToString());
            foreach (var computerItem in computerSource)
            {
                ComputerDefinition curComputerDefinition = null;
                // A yield return cannot sit inside a try block that has a catch clause, so success
                // is carried out of the try in this flag.
                bool added = false;
                try
                {
                    curComputerDefinition = new ComputerDefinition
                                                {
                                                    InitialName = computerItem.Name,
                                                    SourceType = computerSource.Type,
                                                    LastRefreshTime = DateTime.Now,
                                                    Account = computerSource.Account,
                                                    ComputerSource = abaddr
                                                };
                    m_logger.Debug("MonitoredComputers: got computer name from discovery: " + computerItem.Name);

                    var identity = m_computerIdentityProvider.Identify(ManagedObect, abaddr, curComputerDefinition.InitialName);
                    m_logger.Debug("MonitoredComputers: computer name verified by site awareness service");

                    curComputerDefinition.ComputerIdentity = identity;

                    m_logger.Debug("MonitoredComputers: From partial or full discovery new computer is found: {0} [{1}] defUniqId: {2}", computerItem.Name, computerSource.DiscoveryObject, curComputerDefinition.ComputerIdentity.UniqId);
                    // An invalid identity records the source as failed, but the computer is still
                    // mapped and yielded.
                    if (!identity.IsValid)
                    {
                        AddToFailedItems(computerSourceId, abaddr);
                        sourceFailed = true;
                    }

                    var itemInfo = new ItemInfo()
                                       {
                                           ItemValue = abaddr,
                                           ItemType = computerSource.Type.ToString(),
                                           Id = computerSource.Id
                                       };
                    m_computerItemMap.AddOrUpdate(curComputerDefinition.ComputerIdentity.UniqId, itemInfo);
                    added = true;
                }
                catch (Exception ex)
                {
                    m_logger.Debug(string.Format("MonitoredComputers: adding new computer {0} error: {1}.", computerItem.Name, ex));
                    if (throwIfThereIsError)
                    {
                        throw ex;
                    }

                    // When not rethrowing, the error is reported and the item is skipped; the loop
                    // continues with the next item.
                    InvolveInErr(computerSource, ex);
                    sourceFailed = true;
                }

                if (added)
                {
                    yield return curComputerDefinition;
                }
            }

            // Reached only after a full enumeration, so a source that finished is no longer
            // protected from removals.
            m_sourceFailedFlag[abaddr] = false;
            m_logger.Debug("MonitoredComputers: finish getting computer list");
            // A clean pass clears any earlier failed-item entry for this source Id.
            if (!sourceFailed)
            {
                lock (m_fail_items_sync_root)
                {
                    if (m_failedItems.ContainsKey(computerSourceId))
                    {
                        m_failedItems.Remove(computerSourceId);
                    }
                }
            }
        }

        /// <summary>
        /// Reports a load error according to the source kind. File-path sources get a log entry and
        /// an event naming the file. AD container and name sources also get an entry in the failed
        /// items. IP range sources are only logged and written as an event. Any other kind throws,
        /// which escapes the caller's per-item handler.
        /// </summary>
        private void InvolveInErr(IComputerSource2 x, Exception y)
        {
            var param = ((IComputerSource)x).DiscoveryObject.Source;
            if (param is FilePathSource)
            {
                var path = ((FilePathSource)param).Path;
                m_logger.Error(string.Format(StringResources.UnableToRetrieveComputerFromFile, path));
                m_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(ManagedObect, path, string.Format(StringResources.UnableToRetrieveComputerFromFile, path)));
                return;
            }

            if (param is ADContainerSource || param is NameSource)
            {
                var containerSource = GetSourceAddr(param);
                var id = x.Id;
                m_logger.Error("MonitoredComputers: error on try retrieve computers from source: " + containerSource + " related to ID: " + id);
                m_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(ManagedObect, containerSource, string.Format(StringResources.FailGetAuditedComputersList, containerSource, y.Message)));
                AddToFailedItems(x.Id, containerSource);
                return;
            }

            if (param is IPRangeSource)
            {
                var addr = GetSourceAddr(param);
                var id = x.Id;
                m_logger.Error("MonitoredComputers: error on try retrieve computers from source: " + addr + " related to ID: " + id);
                m_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(ManagedObect, addr, string.Format(StringResources.FailGetAuditedComputersList, addr, y.Message)));
                return;
            }

            m_logger.Error(string.Format("MonitoredComputers: not supported type of source {0} - error {1}", ((IComputerSource)x).DiscoveryObject.ToString(), y.Message));
            throw new Exception(string.Format("MonitoredComputers: not supported type of source {0} - error {1}", ((IComputerSource)x).DiscoveryObject.ToString(), y.Message));
        }

        /// <summary>
        /// Returns computers which we can not add to UC
        /// </summary>
        /// <returns>Dictionary in which key is Id of source and value is its adress</returns>
        public Dictionary<string, string> GetFailedItems()
        {
            // Callers receive a copy taken under the lock, not the dictionary that this class
            // keeps updating.
            lock (m_fail_items_sync_root)
            {
                return new Dictionary<string, string>(m_failedItems);
            }
        }

        /// <summary>
        /// The first address recorded for an Id is kept; later failures for the same Id do not
        /// overwrite it.
        /// </summary>
        private void AddToFailedItems(string id, string address)
        {
            lock (m_fail_items_sync_root)
            {
                if (!m_failedItems.ContainsKey(id))
                {
                    m_failedItems.Add(id, address);
                }
            }
        }

        /// <summary>
        /// Returns the string that identifies a source in the failure flags and in ComputerSource:
        /// the canonical name for AD containers, the include range for IP ranges, the name for name
        /// sources, and ToString otherwise.
        /// </summary>
        private string GetSourceAddr(SharedObjectSource source)
        {
            if (source is ADContainerSource)
            {
                return ((ADContainerSource)source).CanonicalName;
            }

            if (source is IPRangeSource)
            {
                return ((IPRangeSource)source).IncludeRange.ToString();
            }

            if (source is NameSource)
            {
                return ((NameSource)source).Name;
            }

            return source.ToString();
        }

        /// <summary>
        /// Update information if current computer
        /// </summary>
        private void UpdateComputerInfo(ComputerDefinition computerUpdate)
        {
            // Refreshes identity, refresh time, account and source on the stored instance rather
            // than replacing it, so any other field the stored instance holds is kept.
            lock (m_sync_root)
            {
                ComputerDefinition computer;
                if (m_managedComputerCollection.TryGetValue(computerUpdate, out computer))
                {
                    computer.ComputerIdentity = computerUpdate.ComputerIdentity;
                    computer.LastRefreshTime = computerUpdate.LastRefreshTime;
                    computer.Account = computerUpdate.Account;
                    computer.ComputerSource = computerUpdate.ComputerSource;
                    m_logger.Debug("MonitoredComputers: {0} updated", computerUpdate.ToString());
                }
                else
                {
                    m_managedComputerCollection[computerUpdate] = computerUpdate;
                    m_logger.Debug("MonitoredComputers: {0} added", computerUpdate.ToString());
                }
            }
        }

        /// <summary>
        /// States are copied under the lock and merged afterwards, so the factory calls run without
        /// holding m_sync_root.
        /// </summary>
        public ICollection<AgentStatusDto> GetAgentStatusSnapshot(StatusFactory statusFactory)
        {
            ComputerState[] monitoredComputers;
            lock (m_sync_root)
            {
                monitoredComputers = m_managedComputerCollection.Values.Select(x => x.State).ToArray();
            }

            var monitoredComputerStates = m_computerCollection.AgentStatesSnapshot;
            return MergeMonitoredComputersWithAgentsStatuses(statusFactory, monitoredComputers, monitoredComputerStates);
        }

        /// <summary>
        /// Pairs each computer state with the agent state that has the same UniqId and removes
        /// matched agents from the dictionary. Leftover agents are then added as agent-only
        /// statuses. For example, computers X and Y with agents X and Z yield X (computer plus
        /// agent), Y (computer only) and Z (agent only).
        /// </summary>
        private static ICollection<AgentStatusDto> MergeMonitoredComputersWithAgentsStatuses(StatusFactory factory, IEnumerable<ComputerState> computerStates, IDictionary<string, AgentState> agentStates)
        {
            var result = new List<AgentStatusDto>();

            foreach (var computerState in computerStates)
            {
                AgentState agentState;
                // Computers without a UniqId are never matched and always get a computer-only
                // status.
                if (!string.IsNullOrEmpty(computerState.UniqId)
                    && agentStates.TryGetValue(computerState.UniqId, out agentState))
                {
                    result.Add(factory.GetStatus(computerState, agentState));
                    // Removing the matched agent is what keeps it out of the agent-only statuses
                    // added at the end.
                    agentStates.Remove(computerState.UniqId);
                    continue;
                }

                result.Add(factory.GetStatus(computerState));
            }

            result.AddRange(agentStates.Select(a => factory.GetStatus(a.Value)));

            return result;
        }

        /// <summary>
        /// Passes the UniqId straight to the computer collection; the managed set here is not
        /// changed.
        /// </summary>
        public void ForceRemove(string computerUniqId)
        {
            m_computerCollection.ForceRemove(computerUniqId);
        }

        /// <summary>
        /// Finds the first managed computer whose UniqId matches case-insensitively, using a linear
        /// search under the lock. Returns false with a null state when no computer matches.
        /// </summary>
        public bool GetComputerState(string computerId, out ComputerState state)
        {
            if (computerId == null)
            {
                throw new ArgumentNullException("computerId");
            }

            lock (m_sync_root)
            {
                var definition = m_managedComputerCollection.Keys
                    .FirstOrDefault(x =>
                        x.ComputerIdentity.UniqId.Equals(computerId, StringComparison.OrdinalIgnoreCase));
                if (definition != null)
                {
                    state = definition.State;
                    m_logger.Debug($"MonitoredComputers: GetComputerState({computerId}) -> {state}");
                    return true;
                }

                state = null;
                m_logger.Debug("MonitoredComputers: GetComputerState(). ComputerId is not monitored: " + computerId);
                return false;
            }
        }

        /// <summary>
        /// Brings the failure flags in line with the new sources. New addresses start as not
        /// failed, existing flags are kept for addresses still present, and flags for addresses no
        /// longer among the sources are deleted.
        /// </summary>
        private void PrepareSources(IEnumerable<IComputerSource2> newComputerSources)
        {
            var sourceSet = new HashSet<string>(m_sourceFailedFlag.Keys);
            foreach (var newComputerSource in newComputerSources)
            {
                var sourceAddr = GetSourceAddr(newComputerSource.DiscoveryObject.Source);
                if (!m_sourceFailedFlag.ContainsKey(sourceAddr))
                {
                    m_sourceFailedFlag[sourceAddr] = false;
                    // A newly added address is never in sourceSet, so there is nothing to remove
                    // from that set.
                    continue;
                }

                sourceSet.Remove(sourceAddr);
            }

            foreach (var source in sourceSet)
            {
                m_sourceFailedFlag.Remove(source);
            }
        }
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Disposes the computer collection and every impersonator currently held.
        /// </summary>
        public void Dispose()
        {
            m_computerCollection.Dispose();

            foreach (var sa in m_securedAccounts.Values)
            {
                sa.Dispose();
            }
        }
        #endregion Implementation of IDisposable

        /// <summary>
        /// Treats two accounts as the same only when both the account name and the clean password
        /// match. A changed password therefore gets a new impersonator, and the old one is
        /// disposed.
        /// </summary>
        private sealed class SecuredAccountAndCleanPasswordEqualityComparer : IEqualityComparer<SecuredAccount>
        {
            public bool Equals(SecuredAccount x, SecuredAccount y)
            {
                return x.AccountName == y.AccountName && x.CleanPassword == y.CleanPassword;
            }

            public int GetHashCode(SecuredAccount account)
            {
                // XOR of ordinal hashes is consistent with Equals, because equal name and password
                // strings always give equal hashes.
                return StringComparer.Ordinal.GetHashCode(account.AccountName) ^ StringComparer.Ordinal.GetHashCode(account.CleanPassword);
            }
        }
    }
}
