/*
 * Keeps an in-memory, case-insensitive map from unique computer id to SharedComputer, guarded by
 * lockObj, and writes it out through the injected persistence provider. AccuireComputer creates an
 * entry the first time an id is seen: it sets up the owner, starts installation and hooks the
 * computer's Committing event to Save. For an id already in the map it only calls SetupOwner.
 * ReleaseComputer starts uninstallation when the current owner leaves, and ClearOrfan drops
 * computers that have no owner and an unfinished installation. Load builds a new map from stored
 * records and swaps it in. Save takes a snapshot under lockObj, then writes it under a separate
 * saveLock with version numbers. Readers get copies taken under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UAVR;
using UAVR.AgentStatuses;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.Ownership;
using UavrServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;
using UAVRServer.Persistence;
using static UAVR.TraceService;

namespace UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry
{
    public class GlobalComputerRegistry : IComputerRegistry
    {
        readonly IPersistenceProvider<SharedComputerRegistryRecord> provider;
        /// <summary>
        /// Guards the computers map and saveVersion. Monitor locks are reentrant, so members that
        /// call Computers while holding it do not deadlock.
        /// </summary>
        readonly object lockObj = new object();
        /// <summary>
        /// Makes provider writes run one at a time and guards savedVersion, so a slow write does
        /// not block registry lookups.
        /// </summary>
        readonly object saveLock = new object();
        /// <summary>
        /// saveVersion is bumped once per snapshot under lockObj. savedVersion is the version last
        /// written.
        /// </summary>
        long saveVersion;
        long savedVersion;

        /// <summary>
        /// Ids that differ only in case, such as "PC-01" and "pc-01", share one entry. Load swaps
        /// in a dictionary with the same comparer.
        /// </summary>
        IDictionary<string, SharedComputer> computers = new Dictionary<string, SharedComputer>(StringComparer.InvariantCultureIgnoreCase);

        public GlobalComputerRegistry(IPersistenceProvider<SharedComputerRegistryRecord> provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Returns null for an invalid identity. Otherwise it returns the existing or newly created
        /// computer for that id.
        /// </summary>
        public IComputer AccuireComputer(ComputerIdentity computerIdentity, string ownerName, ComputerSettings settings)
        {
            if (!computerIdentity.IsValid)
            {
                return null;
            }

            GlobalRegistryLogger.Debug(Messages.AccuireComputerCalled, computerIdentity.OriginalName, computerIdentity.UniqId, ownerName);

            lock (lockObj)
            {
                SharedComputer computer;

                if (computers.TryGetValue(computerIdentity.UniqId, out computer))
                {
                    // An existing computer keeps its installation state and event subscription, so
                    // Save is never hooked twice.
                    computer.SetupOwner(ownerName, settings);
                }
                else
                {
                    computer = new SharedComputer(computerIdentity.UniqId);
                    computer.SetupOwner(ownerName, settings);
                    // Reads CurrentOwner.Data, so it depends on SetupOwner having run on the line
                    // before.
                    computer.InstallInfo.StartInstallation(computer.CurrentOwner.Data);
                    // Any commit on this computer saves the whole registry.
                    computer.Committing += Save;

                    computers[computerIdentity.UniqId] = computer;
                }

                GlobalRegistryLogger.Debug(Messages.AccuireComputerFinished, computerIdentity.OriginalName, computerIdentity.UniqId, ownerName);

                return computer;
            }
        }

        /// <summary>
        /// Does nothing for an unknown id; it never creates an entry, unlike AccuireComputer.
        /// </summary>
        public void UpdateComputerSettings(ComputerIdentity computerIdentity, string ownerName, ComputerSettings settings)
        {
            if (!computerIdentity.IsValid)
            {
                return;
            }

            lock (lockObj)
            {
                SharedComputer computer;

                if (!computers.TryGetValue(computerIdentity.UniqId, out computer))
                {
                    return;
                }

                computer.SetupOwner(ownerName, settings);
            }
        }

        public IEnumerable<IComputer> GetComputersForOwner(string ownerName)
        {
            lock (lockObj)
            {
                var lst = new List<IComputer>();

                // Computers takes lockObj again on the same thread and returns a copy. The
                // returned array is separate from the registry's map.
                foreach (var computer in Computers)
                {
                    if (computer.HasOwner(ownerName))
                        lst.Add(computer);
                }

                return lst.ToArray();
            }
        }

        /// <summary>
        /// If the computer is not in the map, only the start and finish messages are logged.
        /// </summary>
        public void ReleaseComputer(IComputer computer, string ownerName)
        {

            GlobalRegistryLogger.Debug(Messages.ReleaseComputerCalled, computer.State.ComputerName, computer.ComputerUniqId, ownerName);

            lock (lockObj)
            {
                SharedComputer sc;

                if (computers.TryGetValue(computer.ComputerUniqId, out sc))
                {
                    // With no current owner it returns early, so the finish message is not logged.
                    if (sc.CurrentOwner == null)
                        return;

                    if (sc.IsCurrentOwner(ownerName))
                    {
                        // Uninstallation starts before RemoveOwner, while CurrentOwner.Data still
                        // holds the departing owner's settings.
                        sc.InstallInfo.StartUnInstallation(sc.CurrentOwner.Data);

                        GlobalRegistryLogger.Debug(Messages.ReleaseComputerCurrentOwnerUpdated,
                                                 computer.State.ComputerName, computer.ComputerUniqId);
                    }

                    // Runs for any owner name, current or not, so a queued owner can leave without
                    // touching installation.
                    sc.RemoveOwner(ownerName);

                    GlobalRegistryLogger.Debug(Messages.ReleaseComputerSharedDataChanged,
                                             computer.State.ComputerName, computer.ComputerUniqId, ownerName);
                }
            }

            GlobalRegistryLogger.Debug(Messages.ReleaseComputerFinished, computer.State.ComputerName,
                                     computer.ComputerUniqId, ownerName);
        }

        public void ClearOrfan()
        {
            lock (lockObj)
            {
                var garbageList = new List<string>();

                // A computer with no owner whose installation is Finished is kept. Ids are
                // gathered first and removed in a second pass.
                foreach (var comp in Computers.Where(x => x.CurrentOwner == null &&
                                                          x.InstallInfo.State.Status != InstallationStatus.Finished))
                {
                    GlobalRegistryLogger.Debug(Messages.ClearOrfanFoundGarbage, comp.ComputerUniqId);
                    garbageList.Add(comp.ComputerUniqId);
                }

                foreach (var garbage in garbageList)
                {
                    computers.Remove(garbage);
                }
            }
        }

        public ICollection<SharedComputer> Computers
        {
            get
            {
                lock (lockObj)
                {
                    // Only the list is copied. The SharedComputer objects are the live ones held
                    // by the registry.
                    return new List<SharedComputer>(computers.Values);
                }
            }
        }

        public void Load()
        {
            // The new map is filled outside the lock. If a record makes the SharedComputer
            // constructor throw, the old map stays in place.
            Dictionary<string, SharedComputer> tempDict = new Dictionary<string, SharedComputer>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var record in provider.Load())
            {
                var computer = new SharedComputer(record.UniqID, record.GetAgentState(), new ComputerSettings
                {
                    Account = record.InstallInfoRecord.Account,
                    ComputerName = record.InstallInfoRecord.ComputerName
                })
                {
                    ComputerSource = record.ComputerSource
                };
                computer.Committing += Save;

                foreach (var owner in record.Owners)
                {
                    // Owners are set up in the order the record stores them.
                    computer.SetupOwner(owner.Name, new ComputerSettings
                    {
                        Account = owner.Account,
                        ComputerName = owner.ComputerName,
                        SourceType = owner.SourceType
                    });
                }

                GlobalRegistryLogger.Debug(Messages.LoadOneComputer, computer.ComputerUniqId,
                    computer.CurrentOwner == null ? "null" : computer.CurrentOwner.OwnerName, (computer.InstallInfo.State).ToString(), (computer.State).ToString());

                // A later record with the same id, in any case, replaces the earlier one.
                tempDict[computer.ComputerUniqId] = computer;
            }

            lock (lockObj)
            {
                // A single reference swap, so readers see either the old map or the new one, never
                // a mix.
                computers = tempDict;
            }
        }

        public void Save()
        {
            List<SharedComputerRegistryRecord> recordsForSave;
            long version;

            lock (lockObj)
            {
                // Example: call A takes version 5 and call B takes version 6. If B writes first,
                // savedVersion becomes 6 and A is skipped. If A writes first, B still writes
                // afterwards.
                version = ++saveVersion;
                recordsForSave = computers.Values.Select(x => new SharedComputerRegistryRecord(x.ComputerUniqId,
                    x.Owners, x.InstallInfo.Settings, x.State)
                {
                    ComputerSource = x.ComputerSource
                }).ToList();
            }

            lock (saveLock)
            {
                // A snapshot older than the one already written is dropped.
                if (version < savedVersion)
                    return;

                provider.Save(recordsForSave);
                savedVersion = version;
            }
        }

        public SharedComputer[] GetFiltered(Func<IComputer, bool> predicat)
        {
            lock (lockObj)
            {
                // The predicate runs while lockObj is held, so a slow predicate blocks every other
                // registry call.
                return computers.Values.Where(x=>predicat(x)).ToArray();
            }
        }

        public IComputer GetComputerByUniqId(string uniqId)
        {
            lock (lockObj)
            {
                // The lookup ignores case, like every key in the map.
                if (computers.TryGetValue(uniqId, out var computer))
                {
                    return computer;
                }
                return null;
            }
        }

        public IComputer GetComputerByName(string name)
        {
            lock (lockObj)
            {
                foreach (KeyValuePair<string, SharedComputer> pair in computers)
                {
                    // A plain == comparison, so name lookup is case-sensitive, unlike id lookup.
                    // The first match in dictionary order is returned, and null is returned if
                    // none matches.
                    if (pair.Value.InstallInfo.Settings.ComputerName == name)
                    {
                        return pair.Value;
                    }
                }
            }

            return null;
        }
    }
}
