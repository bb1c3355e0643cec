/*
 * Extends the inherited owner handling with an installation record, a unique id, a source label,
 * three activity timestamps, a failure flag and a next-task time. The id-only constructor is used
 * for newly seen computers and creates a fresh InstallationInfo. The second constructor restores a
 * computer from a persisted AgentState and settings, and throws when the state or its
 * InstallationState is null. State builds a new AgentState snapshot from these fields on each
 * read. Each Register method stamps local time and then calls RegisterChange.
 */
using System;
using System.Text;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVR;
using UAVR.AgentStatuses;
using UAVRServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Installation;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UavrServer.ManagedObjectManagement.ComputerManagement
{

    public class SharedComputer : OwnedComputer<ComputerSettings>, IComputer
    {
        IInstallableItem installInfo;
        string uniqId;
        string computerSource;

        DateTime? lastConnectionTime;
        DateTime? lastConfigurationUpdateTime;
        DateTime? lastSessionDownloadTime;
        /// <summary>
        /// Set to the creation time, so a new computer's installation task is due at once.
        /// </summary>
        DateTime nextRun = DateTime.Now;

        bool isFailed;

        /// <summary>
        /// Chains to the id-only constructor first, so a fresh InstallationInfo exists briefly
        /// before the restored one replaces it.
        /// </summary>
        public SharedComputer(string uniqId, AgentState state, ComputerSettings settings):this(uniqId)
        {
            if (state == null)
            {
                throw new ArgumentNullException(Messages.ErrorStateObjectMustBeValid);
            }

            // Timestamps are copied before the InstallationState check, but the constructor still
            // throws if that check fails.
            lastConnectionTime = state.LastConnectionTime;
            lastConfigurationUpdateTime = state.LastConfigurationUpdateTime;
            lastSessionDownloadTime = state.LastSessionDownloadTime;

            if (state.InstallationState == null)
            {
                throw new ArgumentNullException(Messages.ErrorStateInfoObjectMustBeValid);
            }

            InstallInfo = new InstallationInfo(state.InstallationState, settings, this);
        }

        public SharedComputer(string uniqId)
        {
            InstallInfo = new InstallationInfo(this);
            ComputerUniqId = uniqId;
        }

        public IInstallableItem InstallInfo
        {
            get { return installInfo; }
            private set { installInfo = value; }
        }

        /// <summary>
        /// Hides the base ComputerUniqId with new, so code that reads it through the base class
        /// does not see this value.
        /// </summary>
        public new string ComputerUniqId
        {
            get { return uniqId; }
            private set { uniqId = value; }
        }

        ComputerSettings GetSharedData()
        {
            if (CurrentOwner == null || CurrentOwner.Data == null)
            {
                return null;
            }

            return CurrentOwner.Data;
        }

        public string ComputerSource
        {
            get { return computerSource; }
            set { computerSource = value; }
        }

        public AgentState State
        {
            get
            {
                var state = new AgentState();

                state.UniqId = ComputerUniqId;

                // Name fallback: the current owner's settings name, else the install settings
                // name, else Messages.UnknownComputerName. Example: with no owner and install
                // settings named "LAB-3", the state shows "LAB-3".
                state.ComputerName = GetSharedData() != null ? GetSharedData().ComputerName :
                                        InstallInfo.Settings != null ? InstallInfo.Settings.ComputerName : Messages.UnknownComputerName;

                state.CurrentOwner = CurrentOwner != null ? CurrentOwner.OwnerName : null;

                state.LastConnectionTime = this.lastConnectionTime;

                state.LastConfigurationUpdateTime = lastConfigurationUpdateTime;

                state.LastSessionDownloadTime = lastSessionDownloadTime;

                // The installation state is shared by reference rather than rebuilt, so the
                // snapshot reflects later changes to it.
                state.InstallationState = InstallInfo.State;

                return state;
            }
        }

        public void RegisterConnection()
        {
            // Local time from DateTime.Now, not UTC.
            lastConnectionTime = DateTime.Now;
            RegisterChange();
        }

        public void RegisterConfigurationUpdate()
        {
            lastConfigurationUpdateTime = DateTime.Now;
            RegisterChange();
        }

        public void RegisterSessionDownload()
        {
            lastSessionDownloadTime = DateTime.Now;
            RegisterChange();
        }

        public DateTime NextInstallationManagementTask
        {
            get { return nextRun; }
            set { nextRun = value; }
        }

        public bool IsFailed
        {
            get { return isFailed; }
            set { isFailed = value; }
        }

        public bool IsAboutToUninstall()
        {
            // Builds a new State snapshot for the check.
            if (State != null)
                return State.IsAboutToUninstall();

            return false;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(Messages.ComputerIdentifierFormat2, ComputerUniqId));
            sb.AppendLine(CurrentOwner != null ? CurrentOwner.OwnerName : "null");
            // The state text is built from a fresh snapshot. The ">>>end" line marks where one
            // computer's text ends.
            sb.AppendLine(State != null ? State.ToString() : "null");
            sb.AppendLine(">>>end");
            return sb.ToString();
        }
    }
}
