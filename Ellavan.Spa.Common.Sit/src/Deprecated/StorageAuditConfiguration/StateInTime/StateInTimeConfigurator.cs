/*
 * Keeps a per-system state-in-time record in the audit config server tree. The record is a node
 * named by the audited system identifier under the SitStateNodeName node, with status attributes
 * and two container lists (long-term archive and database), where each container holds session
 * child nodes. The update methods fetch or create that node, set attributes or rebuild the
 * container subtrees, then push the whole node back with Store. The read methods map nodes back
 * into configuration objects. The root node is cached but fetched again when asked for with
 * isForUpdating. In teams mode every update returns at once and state reads yield an empty state
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Helpers;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime
{
    public partial class StateInTimeConfigurator : IStateInTimeConfigurator
#region members
    {
        private readonly string _auditedSystemIdentificator;
        private readonly AuditCore.IConfigServer _configServer;
        private readonly ITraceLogger _trace;
        private readonly bool _isForTeams;

        /// <summary>
        /// Cached root node for this system. GetStateInTimeRootNode returns it as-is only when
        /// isForUpdating is false; otherwise it is replaced by a fresh fetch.
        /// </summary>
        private AuditCore.IACNode _stateInTimeRootNode;
        /// <summary>
        /// Used in both directions: by value when writing the StatusCode attribute, and by key when
        /// reading it back. A status must appear here to be stored, and a stored code must appear
        /// here to be read.
        /// </summary>
        private readonly Dictionary<string, StateInTimeState> _stateMapping = new Dictionary<string, StateInTimeState>
        {
            {"RunInProgress", StateInTimeState.RunInProgress},
            {"StopInProgress", StateInTimeState.StopInProgress},
            {"Completed", StateInTimeState.Completed},
            {"Failed", StateInTimeState.Failed},
            {"PartialCompleted", StateInTimeState.PartialCompleted},
            {"Stopped", StateInTimeState.Stopped},
        };
#endregion
        public StateInTimeConfigurator(string auditedSystemIdentificator, bool isForTeams, AuditCore.IConfigServer configServer, ITraceLogger trace)
#region members
        {
            _auditedSystemIdentificator = auditedSystemIdentificator;
            _configServer = configServer;
            _trace = trace;
            _isForTeams = isForTeams;
        }
#endregion

        /// <summary>
        /// These only test whether the path exists and never create nodes, unlike
        /// GetStateInTimeRootNode.
        /// </summary>
        public bool HasStateConfiguration() => CheckStateNode();
        public bool HasUpdateCommandConfiguration() => CheckUpdateCommandNode();
        /// <summary>
        /// Passes true so the node is fetched again rather than taken from the cache. In teams mode
        /// the null node is never touched, because FromCfgStateInTime returns an empty
        /// configuration first.
        /// </summary>
        public StateInTimeStateConfiguration ReadState() => FromCfgStateInTime(GetStateInTimeRootNode(true));
        public void UpdateState(StateInTimeStateConfiguration sitState)
        {
            if (_isForTeams)
                return;

            // Uses the cached node if there is one. The overloads below pass true and fetch again.
            var x = GetStateInTimeRootNode();

            UpdateState(x, sitState.Status, sitState.Description);
            x.SetAttribute("UpdateCommandIdentificator", sitState.UpdateCommandIdentificator);

            // Creates either container root if it is missing, so the first write on a new node can
            // still fill both lists.
            var longtermRoot = x.CheckChildByName(StateInTimeConfigStorePaths.LongTermArchiveContainersNodeName) ?? x.AddChild(StateInTimeConfigStorePaths.LongTermArchiveContainersNodeName);
            var datebaseRoot = x.CheckChildByName(StateInTimeConfigStorePaths.DatabaseArchiveContainersNodeName) ?? x.AddChild(StateInTimeConfigStorePaths.DatabaseArchiveContainersNodeName);

            // Both lists are emptied before re-adding, so the stored containers become exactly
            // sitState's lists and any container missing from them disappears.
            RemoveAllChildren(longtermRoot);
            RemoveAllChildren(datebaseRoot);

            sitState.LongTermContainers.ToList().ForEach(i => longtermRoot.AddChild(ToCfg(i)));
            sitState.DatabaseContainers.ToList().ForEach(i => datebaseRoot.AddChild(ToCfg(i)));

            // The node is stored once, after every attribute and child change, so the server sees
            // one combined update.
            StoreNodeToConfigServer(x);
        }

        public void UpdateStatusDateTime(DateTime statusDateTime)
        {
            if (_isForTeams)
                return;

            var x = GetStateInTimeRootNode(true);
            FillWithstatusDateTimeProperty(x, statusDateTime);
            StoreNodeToConfigServer(x);
        }

        private static void FillWithstatusDateTimeProperty(AuditCore.IACNode x, DateTime y)
        {
            // Converted to local time before formatting, matching the session timestamps written
            // by ToCfg.
            x.SetAttribute("StatusDateTime", DateTimeFunctions.DateTimeToIso8601String(y.ToLocalTime()));
        }

        public void UpdateState(StateInTimeState status, string description)
        {
            if (_isForTeams)
                return;

            var x = GetStateInTimeRootNode(true);
            UpdateState(x, status, description);
            StoreNodeToConfigServer(x);
        }

        private void UpdateState(AuditCore.IACNode x, StateInTimeState y, string s)
        {
            // Reverse lookup by enum value. A status with no entry in _stateMapping makes First
            // throw, and nothing is written.
            var kvp = _stateMapping.First(_ => _.Value == y);
            x.SetAttribute("StatusCode", kvp.Key);
            x.SetAttribute("StatusDescription", s);
        }

        public StateInTimeCommandConfiguration ReadUpdateCommand() 
        {
            var x = GetUpdateCommandRootNode();
            // Returns null when the update command path does not exist.
            if (x == null) { return null; }
            return FromCfgUpdateCommand(x);
        }

        private void StoreNodeToConfigServer(AuditCore.IACNode x)
        {
            // The stack trace is logged at verbose level so each store can be traced to its
            // caller.
            _trace.TraceVerbose(Environment.StackTrace);
            _trace.TraceVerbose("Going to store node:{0}{1}", Environment.NewLine, x.ToStringPresentation());
            _configServer.Store(x);
        }

        private AuditCore.IACNode ToCfg(StateInTimeContainerInfo x)
        {
            AuditCore.IACNode y;
            y = AuditCore.ACNodeFactory.CreateNode(x.ContainerGuid.ToString());
            // Guid.Empty is not written. FromCfg reads a missing attribute as Guid.Empty, so both
            // cases round-trip to the same value.
            if (x.ZeroSessionIdentificator != Guid.Empty)
            {
                y.SetAttribute("ZeroSessionIdentificator", x.ZeroSessionIdentificator.ToString());
            }

            x.Sessions.ToList().ForEach(_ => y.AddChild(ToCfg(_)));

            return y;
        }

        private AuditCore.IACNode ToCfg(StateInTimeSessionInfo x)
        {
            AuditCore.IACNode y;
            y = AuditCore.ACNodeFactory.CreateNode(x.Identificator.ToString());

            y.SetAttribute("SessionDateTime",
                DateTimeFunctions.DateTimeToIso8601String(x.SessionDateTime.ToLocalTime().DiscardSeconds())
            );

            // Only Completed and RunInProgress are written. For example, a NotUploaded session is
            // stored with no UploadStatus attribute and reads back as None through
            // ParceZeroSessionUploadStatus.
            if (x.UploadStatus == Database.ZeroSessionUploadStatus.Completed || x.UploadStatus ==Database.ZeroSessionUploadStatus.RunInProgress)
            {
                y.SetAttribute("UploadStatus", x.UploadStatus.ToString());
                // LastCompletedTime is written only alongside one of those two statuses, and only
                // when it is not default(DateTime).
                if (x.LastCompletedTime != default(DateTime))
                {
                    y.SetAttribute("LastCompletedTime",
                        DateTimeFunctions.DateTimeToIso8601String(x.LastCompletedTime.ToLocalTime().DiscardSeconds())
                    );
                }
            }

            return y;
        }

        private StateInTimeStateConfiguration FromCfgStateInTime(AuditCore.IACNode x)
        {
            if (_isForTeams) { return new StateInTimeStateConfiguration(); }

            // An unknown StatusCode fails the dictionary lookup, and a malformed
            // UpdateCommandIdentificator makes new Guid throw FormatException.
            var y = new StateInTimeStateConfiguration 
            {
                Status = _stateMapping[x.GetAttributeString("StatusCode")],
                Description = x.GetAttributeString("StatusDescription"),
                UpdateCommandIdentificator = new Guid(x.GetAttributeString("UpdateCommandIdentificator")),
            };

            // Both container children are looked up by indexer here, whereas FromCfgUpdateCommand
            // treats the long-term one as optional.
            var l = x.ChildrenDict[StateInTimeConfigStorePaths.LongTermArchiveContainersNodeName];
            var d = x.ChildrenDict[StateInTimeConfigStorePaths.DatabaseArchiveContainersNodeName];
                               
            y.LongTermContainers.AddRange(l.ChildrenDict.Values.Select(FromCfg));
            y.DatabaseContainers.AddRange(d.ChildrenDict.Values.Select(FromCfg));

            return y;
        }

        private StateInTimeCommandConfiguration FromCfgUpdateCommand(AuditCore.IACNode x)
        {
            if (_isForTeams) { return null; }

            AuditCore.IACNode l;
            // A command node may lack the long-term container child. In that case l stays null and
            // no long-term containers are added.
            x.ChildrenDict.TryGetValue(StateInTimeConfigStorePaths.LongTermArchiveContainersNodeName, out l);
            var d = x.ChildrenDict[StateInTimeConfigStorePaths.DatabaseArchiveContainersNodeName];

            string sitUpdateId = x.CheckAttribute("UpdateCommandIdentificator")?.GetString();
            string sitUpdateName = x.CheckAttribute("CommandName")?.GetString();
            
            // A node missing either attribute reads as no command, the same result as a missing
            // node.
            if (sitUpdateId == null || sitUpdateName == null) { return null; }

            var y = new StateInTimeCommandConfiguration 
            {
                UpdateCommandIdentificator = new Guid(sitUpdateId),
                CommandName = sitUpdateName,
            };
            y.DatabaseContainers.AddRange(d.ChildrenDict.Values.Select(FromCfg));
            if (l != null)
            {
                y.LongTermContainers.AddRange(l.ChildrenDict.Values.Select(FromCfg));
            }
            return y;
        }

        private StateInTimeSessionInfo FromCfgSession(AuditCore.IACNode x)
        {
            var y = new StateInTimeSessionInfo();
            y.Identificator = new Guid(x.GetName());
            y.SessionDateTime = ParceDateTime(x.GetAttributeString("SessionDateTime"));
            
            // A missing attribute becomes an empty string, which maps to None in
            // ParceZeroSessionUploadStatus.
            var _A = x.CheckAttribute("UploadStatus")?.GetString();
            if (_A == null) { _A = string.Empty; }
            
            y.UploadStatus = ParceZeroSessionUploadStatus(_A);

            var _B = x.CheckAttribute("LastCompletedTime")?.GetString();
            if (_B == null) { _B = string.Empty; }
            // A missing LastCompletedTime is passed as an empty string, and ParceDateTime returns
            // default(DateTime) whenever the parse fails.
            y.LastCompletedTime =  ParceDateTime(_B);
            
            return y;
        }

        private StateInTimeContainerInfo FromCfg(AuditCore.IACNode x)
        {
            // Container node names are parsed as GUIDs, so a child with a non-GUID name makes new
            // Guid throw.
            var y = new StateInTimeContainerInfo
            {
                ContainerGuid = new Guid(x.GetName()),
                ZeroSessionIdentificator = new Guid(x.GetAttributeString("ZeroSessionIdentificator", Guid.Empty.ToString()))
            };

            y.Sessions.AddRange(x.ChildrenDict.Values.Select(FromCfgSession));
            return y;
        }

        private DateTime ParceDateTime(string x)
        {
            string _ = x;
            // Any string that does not parse, including an empty one, yields default(DateTime)
            // instead of throwing.
            return DateTimeFunctions.TryParceIso8601String(_, out var y) ? 
                    y : 
                    default(DateTime);
        }

        private Database.ZeroSessionUploadStatus ParceZeroSessionUploadStatus(string x)
        {
            // The string must equal the enum member name exactly (ordinal, case-sensitive). Any
            // other text, including empty, gives None.
            if (x==nameof(Database.ZeroSessionUploadStatus.Completed)) { return Database.ZeroSessionUploadStatus.Completed; }
            if (x==nameof(Database.ZeroSessionUploadStatus.NotUploaded)) { return Database.ZeroSessionUploadStatus.NotUploaded; }
            if (x==nameof(Database.ZeroSessionUploadStatus.RunInProgress)) { return Database.ZeroSessionUploadStatus.RunInProgress; }
            return Database.ZeroSessionUploadStatus.None;
        }

        private bool CheckStateNode()
        {
            return _configServer.RetrieveByPathIfExists(SitStateStatusNodePath) != null;
        }

        private bool CheckUpdateCommandNode()
        {
            return _configServer.RetrieveByPathIfExists(SitUpdateCommandNodePath) != null;
        }

        private AuditCore.IACNode GetStateInTimeRootNode(bool isForUpdating = false)
        {
            if (_isForTeams) { return null; }
            // The cache is used only for non-updating reads, so update paths always start from the
            // server's current node.
            if (_stateInTimeRootNode != null && !isForUpdating) { return _stateInTimeRootNode; }

            var stateNode = _configServer.RetrieveByPath(StateInTimeConfigStorePaths.SitStateNodeName);
            _stateInTimeRootNode = stateNode.CheckChildByName(_auditedSystemIdentificator);

            if (_stateInTimeRootNode != null)
            {
                _trace.TraceVerbose(Environment.StackTrace);
                _trace.TraceVerbose("StateInTime node exists{0}{1}", Environment.NewLine, _stateInTimeRootNode.ToStringPresentation());
                return _stateInTimeRootNode;
            }
            
            // The new child is assigned to the cache before UpdateState runs. UpdateState then
            // gets this node from GetStateInTimeRootNode without fetching again, writes a
            // Completed status with empty container lists, and stores it. Reversing these two
            // lines would make UpdateState fetch and create again.
            _stateInTimeRootNode = stateNode.AddChild(_auditedSystemIdentificator);
            UpdateState(new StateInTimeStateConfiguration{Status = StateInTimeState.Completed, StatusDateTime = DateTime.UtcNow, Description = string.Empty, UpdateCommandIdentificator = Guid.Empty});
            return _stateInTimeRootNode;
        }

        private AuditCore.IACNode GetUpdateCommandRootNode()
        {
            return _configServer.RetrieveByPathIfExists(SitUpdateCommandNodePath);
        }

        /// <summary>
        /// Built from the audited system identifier through SitNodePathAccessor, and used only by
        /// the existence checks.
        /// </summary>
        private string SitStateStatusNodePath => SitNodePathAccessor.SitStateStatusNodePath(_auditedSystemIdentificator);
        private string SitUpdateCommandNodePath => SitNodePathAccessor.UpdateSitCommandNodePath(_auditedSystemIdentificator);
    }
}
