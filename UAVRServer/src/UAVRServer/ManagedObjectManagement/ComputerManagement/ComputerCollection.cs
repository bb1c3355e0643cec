/*
 * Tracks which computers one named collection monitors, keyed by their definitions, and keeps that
 * set in step with a shared computer registry. ChangeMonitoredComputers splits the stored keys
 * against an incoming list into leaving, remaining and new definitions and handles them in that
 * order: release, update, acquire. Releasing either drops the computer at once or first starts an
 * uninstallation, depending on its installation state. Acquiring claims the computer in the
 * registry under this collection's name. Restore rebuilds the map from the registry for that name,
 * and every public member except Dispose holds one lock object while it works on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UAVR;
using UAVR.ManagedObjectSettings;
using static UAVR.TraceService;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVR.AgentStatuses;
using UAVRServer.Common;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UavrServer.ManagedObjectManagement.ComputerManagement
{
    public class ComputerCollection : IComputerCollection, IDisposable
    {
        private readonly IComputerRegistry myComputerRegistry;
        /// <summary>
        /// Maps each stored definition to the registry computer it was acquired or restored as;
        /// lookups by key use ComputerDefinition's own equality, not myEqualityComparer.
        /// </summary>
        private readonly IDictionary<ComputerDefinition, IComputer> myComputers = new Dictionary<ComputerDefinition, IComputer>();
        private readonly object myComputersLockObject = new object();

        /// <summary>
        /// Used only to pair a stored definition with its counterpart in the incoming list during
        /// an update.
        /// </summary>
        private readonly ComputerDefinitionUniqEquality myEqualityComparer =
            new ComputerDefinitionUniqEquality();

        /// <summary>
        /// Owner name under which this collection acquires, updates and releases computers in the
        /// registry.
        /// </summary>
        private readonly string myName;


        public ComputerCollection(string name, IComputerRegistry computerRegistry)
        {
            myName = name;
            myComputerRegistry = computerRegistry;
        }


        #region IComputerCollection Members

        public void ChangeMonitoredComputers(ComputerDefinition[] newComputers)
        {
            lock (myComputersLockObject)
            {

                // The reconfigurator compares the stored keys with the incoming list, and all
                // three groups are processed while the lock is held, so no other locked member
                // sees a half-applied change.
                var reconfigurator = new ComputerCollectionReconfigurator(myComputers.Keys, newComputers);

                doForeach(reconfigurator.OldItems, computerDefinition => ReleaseComputer(computerDefinition, myName));
                // For a remaining computer the incoming definition is passed on, not the stored
                // one, so the new source, account and source type reach the computer and the
                // registry.
                doForeach(reconfigurator.SameItems, computerDefinition => UpdateComputerData(Array.Find(newComputers, definition => myEqualityComparer.Equals(definition, computerDefinition)), myName));
                doForeach(reconfigurator.NewItems, computerDefinition => acquireNewComputer(computerDefinition, myName));
            }
        }

        public ComputerDefinition[] GetCurrentComputerList()
        {
            var computerList = new List<ComputerDefinition>();
            // This reads the keys under the lock.
            lock (myComputersLockObject)
            foreach (ComputerDefinition item in myComputers.Keys)
            {
                // Fresh copies are returned, so callers get no reference to the stored dictionary
                // keys.
                computerList.Add(
                    new ComputerDefinition
                    {
                        Account = item.Account,
                        InitialName = item.InitialName,
                        SourceType = item.SourceType,
                        LastRefreshTime = item.LastRefreshTime,
                        ComputerIdentity = item.ComputerIdentity,
                        ComputerSource = item.ComputerSource
                    });
            }

            return computerList.ToArray();
        }

        #endregion

        private void acquireNewComputer(ComputerDefinition computerDefinition, string computerCollectionName)
        {
            // Claims the computer in the registry with settings taken from the definition; a null
            // result stores nothing, so the definition stays absent from the keys.
            ComputerCollectionLogger.Debug(
                Resources.Debug_Acquire__0_computer, computerDefinition);

            IComputer addedComputer = myComputerRegistry.AccuireComputer(computerDefinition.ComputerIdentity,
                computerCollectionName,
                new UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.ComputerSettings
                {
                    ComputerName = computerDefinition.ComputerIdentity.OriginalName,
                    SourceType = computerDefinition.SourceType,
                    Account = computerDefinition.Account
                });

            var newComputer = addedComputer;
            if (newComputer != null)
            {
                // The source is not among the registry settings, so it is copied onto the computer
                // directly.
                newComputer.ComputerSource = computerDefinition.ComputerSource;
                myComputers[computerDefinition] = newComputer;
            }
        }

        /// <summary>
        /// Should be called with locked myComputers
        /// </summary>
        private void UpdateComputerData(ComputerDefinition computerDefinition, string computerCollectionName)
        {
            if (!computerDefinition.ComputerIdentity.IsValid)
            {
                return;
            }
            ComputerCollectionLogger.Debug(
                Resources.Debug_Update__0__computerName, computerDefinition);

            // The stored entry is found by a case-insensitive UniqId match, so a stored "ABC"
            // matches an incoming "abc". The stored key itself is not replaced.
            ComputerDefinition oldComputerDefinition = myComputers.Keys.FirstOrDefault(definitionFromStorage => definitionFromStorage.ComputerIdentity.UniqId
                .Equals(computerDefinition.ComputerIdentity.UniqId, StringComparison.InvariantCultureIgnoreCase));
            if (oldComputerDefinition == null)
            {
                return;
            }

            IComputer computer = myComputers[oldComputerDefinition];
            computer.ComputerSource = computerDefinition.ComputerSource;

            myComputerRegistry.UpdateComputerSettings(computerDefinition.ComputerIdentity, computerCollectionName, new UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.ComputerSettings
            {
                ComputerName = computerDefinition.ComputerIdentity.OriginalName,
                SourceType = computerDefinition.SourceType,
                Account = computerDefinition.Account
            });

            InstallationState installationState = computer.InstallInfo.State;
            // Installation starts here only when this collection is the current owner and the
            // state is type Installation with status Undefined.
            if (computer.IsCurrentOwner(computerCollectionName) &&
                installationState.Status == InstallationStatus.Undefined &&
                installationState.Type == InstallationOperationType.Installation)
            {
                computer.InstallInfo.StartInstallation(computer.CurrentOwner.Data);
            }
        }

        private void doForeach<T>(IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
            }
        }

        /// <summary>
        /// Should be called with locked myComputers
        /// </summary>
        private void ReleaseComputer(ComputerDefinition computerDefinition, string computerCollectionName)
        {
            // Examples of the outcome: not owned by this collection → dropped; Installation in
            // progress or failed → left as is; Update or ParametersUpdate failed, or Installation
            // still Undefined → dropped; any other combination → uninstallation started.
            ComputerCollectionLogger.Debug(
                Resources.Releasing_computer__0__computerName, computerDefinition);

            IComputer computerToRelease = myComputers[computerDefinition];

            // A computer owned by another collection is only released from this one, with no
            // installation handling.
            if (!computerToRelease.IsCurrentOwner(computerCollectionName))
            {
                ReleaseComputerForeignOwner(computerDefinition, computerCollectionName);
                return;
            }

            InstallationState myInstallationState = computerToRelease.InstallInfo.State;

            // An installation that is running or has failed is left alone, so the computer stays
            // in the map and stays registered under this owner.
            if (myInstallationState.Type == InstallationOperationType.Installation)
            {
                if ((myInstallationState.Status == InstallationStatus.InstallationFailure) ||
                    (myInstallationState.Status == InstallationStatus.InProcess))
                {
                    return;
                }
            }

            // Failed updates or parameter updates, and installations still at Undefined status,
            // are released and removed at once without an uninstallation.
            if ((((myInstallationState.Type == InstallationOperationType.Update) ||
                  (myInstallationState.Type == InstallationOperationType.ParametersUpdate)) &&
                 (myInstallationState.Status == InstallationStatus.InstallationFailure)) ||
                ((myInstallationState.Type == InstallationOperationType.Installation) &&
                 (myInstallationState.Status == InstallationStatus.Undefined)))
            {
                ReleaseComputerForeignOwner(computerDefinition, computerCollectionName);
            }
            else
            {
                // The entry is not removed here, so the computer stays in the map and still
                // appears in GetCurrentComputerList.
                computerToRelease.InstallInfo.StartUnInstallation(computerToRelease.CurrentOwner.Data);

            }
        }


        private void ReleaseComputerForeignOwner(ComputerDefinition computerDefinition, string computerCollectionName)
        {
            // Releases in the registry first and then removes the entry; the definition must be a
            // stored key, or the indexer throws KeyNotFoundException.
            IComputer computer = myComputers[computerDefinition];

            myComputerRegistry.ReleaseComputer(computer, computerCollectionName);
            myComputers.Remove(computerDefinition);
        }

        #region IComputerCollection Members


        public IDictionary<string, AgentState> AgentStatesSnapshot
        {
            get
            {
                lock (myComputersLockObject)
                {
                    // Only valid identities are included. Entries are keyed by each state's UniqId
                    // ignoring case, so two states whose UniqIds differ only in case would make
                    // ToDictionary throw ArgumentException.
                    return myComputers.Where(x => x.Key.ComputerIdentity.IsValid).Select(x => x.Value.State).ToDictionary(x =>
                        x.UniqId, StringComparer.InvariantCultureIgnoreCase);
                }
            }
        }

        public void Restore()
        {
            lock (myComputersLockObject)
            {
                // The map is cleared and refilled from the registry computers owned by this
                // collection's name, with definitions rebuilt from the owner's stored data;
                // LastRefreshTime keeps its default.
                IEnumerable<IComputer> computers = myComputerRegistry.GetComputersForOwner(myName);
                myComputers.Clear();

                foreach (IComputer restoredComputer in computers)
                {
                    var newComputerDefinition = new ComputerDefinition
                    {
                        InitialName = restoredComputer.CurrentOwner.Data.ComputerName,
                        SourceType = restoredComputer.CurrentOwner.Data.SourceType,
                        ComputerIdentity = new ComputerIdentity(restoredComputer.CurrentOwner.Data.ComputerName, restoredComputer.ComputerUniqId),
                        Account = restoredComputer.CurrentOwner.Data.Account,
                        ComputerSource = restoredComputer.ComputerSource
                    };

                    // When two registry computers yield definitions equal under the dictionary's
                    // key comparison, the first one is kept.
                    if (!myComputers.ContainsKey(newComputerDefinition))
                    {
                        myComputers[newComputerDefinition] = restoredComputer;
                    }
                }
            }
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Keys are copied to an array first because each release removes an entry, and
            // changing the dictionary while enumerating its live key collection would throw. Every
            // computer is released here whatever its installation state.
            foreach (ComputerDefinition computerDefinition in myComputers.Keys.ToArray())
            {
                ReleaseComputerForeignOwner(computerDefinition, myName);
            }
        }

        #endregion

        public void ForceRemove(string uniqId)
        {
            lock (myComputersLockObject)
            {
                // Matches by UniqId ignoring case and releases the computer whatever its ownership
                // or installation state; if nothing matches, nothing happens.
                var computer = myComputers.Keys.FirstOrDefault(x => StringComparer.InvariantCultureIgnoreCase.Compare(x.ComputerIdentity.UniqId, uniqId) == 0);
                if (computer != null)
                {
                    ReleaseComputerForeignOwner(computer, myName);
                }
            }
        }
    }
}
