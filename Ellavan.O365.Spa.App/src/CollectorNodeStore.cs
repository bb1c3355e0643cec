/*
 * Finds or builds the configuration-tree branch that holds an online collector's status for one
 * site, and writes status or daily-task scheduling data under it. The branch runs StatusesRoot,
 * ManagedObjectsDataCollectionStatus, the collector node, the site id and then the instance node
 * name. Each Get/Create helper looks up its level by path and, if that level is missing, asks the
 * level above for a new child, so a missing chain is built from the top down. Instance methods
 * share the config server, root node and names given at construction, while the static Store/Load
 * methods work on any parent node passed to them.
 */
using System;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

internal sealed class CollectorNodeStore : IDisposable
{
    private readonly IConfigServer _configSrv;
    private readonly IRootNode _rootNode;
    private readonly string _siteId;
    private readonly string _nodeName;

    public CollectorNodeStore(IConfigServer configSrv, string siteId, string nodeName)
    {
        _configSrv = configSrv;
        // The root node is created here and released in Dispose; it supplies the top of the chain
        // when the data-collection status node has to be created.
        _rootNode = new RootNode(_configSrv);
        _siteId = siteId;
        _nodeName = nodeName;
    }

    private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Fixed three-segment prefix shared by every site; GetCollectorStatusHolderNodePath appends
    /// the site id and RetrieveOrCreateTaskNode then appends the node name.
    /// </summary>
    private static readonly string CollectorStatusCollectedDataNodePath
        = NodeExtensions.BuildPath(
            new[]
            {
                Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.Name,
                Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.Name,
                Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.Name
            }
        );

    /// <summary>
    /// The node is disposed after the write; the third argument is forwarded as
    /// StoreCollectorStatus's createIfNotExists and so picks the store mode, while
    /// createIfNotExists here only decides whether the node is built.
    /// </summary>
    public void WriteCollectorStatus(CollectorStatus status, bool createIfNotExists, bool defaultDailyTaskSchedulerDataStatus)
    {
        using (var collectorStatusNode = RetrieveOrCreateTaskNode(createIfNotExists))
        {
            SaveCollectorStatus(status, collectorStatusNode, defaultDailyTaskSchedulerDataStatus);
        }
    }

    /// <summary>
    /// Returns null when the node is missing and createIfNotExists is false; any returned node
    /// belongs to the caller, who must dispose it.
    /// </summary>
    public IACNode RetrieveOrCreateTaskNode(bool createIfNotExists)
    {
        string statusNodePath = NodeExtensions.BuildPath(new[] { GetCollectorStatusHolderNodePath(), _nodeName });
        IACNode collectorStatusNode = _configSrv.RetrieveByPathIfExists(statusNodePath);
        if (collectorStatusNode == null && createIfNotExists)
        {
            return CreateCollectorStatusNode();
        }
        return collectorStatusNode;
    }

    private IACNode CreateCollectorStatusNode()
    {
        // The holder is disposed once the child exists, so only the new child reaches the caller.
        using (var csh = CreateOrUpgradeCollectorStatusHolderNode())
        {
            return csh.AddChild(_nodeName);
        }
    }

    private IACNode CreateOrUpgradeCollectorStatusHolderNode()
    {
        IACNode holderNode = _configSrv.RetrieveByPathIfExists(GetCollectorStatusHolderNodePath());
        if (holderNode == null)
        {
            return CreateCollectorStatusHolderNode();
        }
        return holderNode;
    }

    private string GetCollectorStatusHolderNodePath()
    {
        string[] nodeParts = { CollectorStatusCollectedDataNodePath, _siteId };
        return NodeExtensions.BuildPath(nodeParts);
    }

    private IACNode CreateCollectorStatusHolderNode()
    {
        using (var collectedDataNode = GetOrCreateCollectorStatusCollectedDataNode())
        {
            // Same pattern one level up: the collected-data node is released after the site-id
            // child is added.
            return collectedDataNode.AddChild(_siteId);
        }
    }

    private IACNode GetOrCreateCollectorStatusCollectedDataNode()
    {
        IACNode collectorNode = _configSrv.RetrieveByPathIfExists(CollectorStatusCollectedDataNodePath);
        if (collectorNode == null)
        {
            return CreateCollectorStatusCollectedDataNode();
        }
        return collectorNode;
    }

    private IACNode CreateCollectorStatusCollectedDataNode()
    {
        // Top of the chain: the status root comes from the root node rather than from a path
        // lookup, and the collector node is added beneath it.
        using (var statusesNode = GetStatusesNode())
        {
            return statusesNode.AddChild(Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.Name);
        }
    }

    private IACNode GetStatusesNode()
    {
        return _rootNode.GetManagedObjectsDataCollectionStatusNode();
    }

    /// <summary>
    /// Wraps parent with ownsNode: false, so parent remains the caller's to dispose.
    /// createIfNotExists selects smCreateOrUpdateAndSubscribe, and otherwise smDefault is used.
    /// Both trace lines run after the store, so a store that throws logs nothing.
    /// </summary>
    public static void StoreCollectorStatus(IConfigServer configSrv, IACNode parent, CollectorStatus status, bool createIfNotExists)
    {
        using (CollectorStatusNode2 csn2 = new CollectorStatusNode2(parent, ownsNode: false))
        {
            csn2.SetStatus(status);
            using (var child = csn2.TryGetNode()) 
            {
                configSrv.Store(
                        child,
                        createIfNotExists 
                        ? EnumStoreMode.smCreateOrUpdateAndSubscribe
                        : EnumStoreMode.smDefault);
                Logger.Trace("Saved monitored system status. " + GetString(status) +
                                 ". View name: " + parent.Name + ").");
                Logger.Trace(child.ToStringPresentation(true));
            }
        }            
    }

    /// <summary>
    /// Status is set only when it is non-null; the four flag attributes are always written and then
    /// stored with smDefault.
    /// </summary>
    public static void StoreDailyTaskSchedule(IConfigServer configSrv, IACNode parent, DefaultDataCollectionTaskSchedulerData defValue)
    {
        using (CollectorStatusNode2 csn2 = new CollectorStatusNode2(parent, ownsNode: false))
        {
            if (defValue.Status != null)
                csn2.SetStatus(defValue.Status);
            using (var child = csn2.TryGetNode())
            {
                child.SetAttribute(DailyTaskNode.StopEventName, defValue.StopEventName);
                child.SetAttribute(DailyTaskNode.IsRemoteDailyTask, defValue.IsRemoteDailyTask);
                child.SetAttribute(DailyTaskNode.IsCalculateStatusTask, defValue.IsCalculateStatusTask);
                child.SetAttribute(DailyTaskNode.IsForced, defValue.IsForced);

                configSrv.Store(child, EnumStoreMode.smDefault);

                Logger.Trace("Saved data collection task scheduling request. " + GetString(defValue) +
                             ". View name: " + parent.Name + ").");
                Logger.Trace(child.ToStringPresentation(true));
            }
        }
    }

    /// <summary>
    /// Mirror of StoreDailyTaskSchedule: null and false are the defaults passed to the attribute
    /// readers for the stop event name and the three flags.
    /// </summary>
    public static DefaultDataCollectionTaskSchedulerData LoadDailyTaskSchedule(IConfigServer configSrv, IACNode parent)
    {
        using (CollectorStatusNode2 csn2 = new CollectorStatusNode2(parent, ownsNode: false))
        {
            var result = new DefaultDataCollectionTaskSchedulerData();
            result.Status = csn2.TryGetStatus();
            using (var child = csn2.TryGetNode())
            {
                result.StopEventName = child.GetAttributeString(DailyTaskNode.StopEventName, null);
                result.IsRemoteDailyTask = child.GetAttributeBool(DailyTaskNode.IsRemoteDailyTask, false);
                result.IsCalculateStatusTask = child.GetAttributeBool(DailyTaskNode.IsCalculateStatusTask, false);
                result.IsForced = child.GetAttributeBool(DailyTaskNode.IsForced, false);
            }
            return result;
        }
    }

    private void SaveCollectorStatus(CollectorStatus status, IACNode collectorStatusNode, bool defaultDailyTaskSchedulerDataStatus)
    {
        // A null node means RetrieveOrCreateTaskNode found none, or was not allowed to create one;
        // in that case nothing is written and only a debug line is logged.
        if (collectorStatusNode != null)
            SaveCollectorStatusAndScheduleCalculatingTask(collectorStatusNode, status, defaultDailyTaskSchedulerDataStatus);
        else
        {
            Logger.Debug("Your rights are not enough to save monitored system status in Configuration storage.");
        }
    }

    private void SaveCollectorStatusAndScheduleCalculatingTask(IACNode parent, CollectorStatus status, bool defaultDailyTaskSchedulerDataStatus)
    {
        StoreCollectorStatus(_configSrv, parent, status, defaultDailyTaskSchedulerDataStatus);
    }

    private static string GetString(CollectorStatus status)
    {
        // A null State or Description prints as empty quotes; Time is formatted with the current
        // culture.
        string stateValuePresentation = "Data collection state: State: \"{0}\", Description: \"{1}\" (time: {2})";
        string result =
            String.Format(
                stateValuePresentation,
                status.State ?? "",
                status.Description ?? "",
                status.Time);
        return result;
    }

    private static string GetString(DefaultDataCollectionTaskSchedulerData dailyTaskSchedulerData)
    {
        // The status and stop-event parts appear only when set, each followed by a space. When
        // both are null the output is, e.g., "Is Remote Daily Task: False Is Calculate Status
        // Task: True Is Forced: False".
        var statusString = String.Empty;
        if (dailyTaskSchedulerData.Status != null)
            statusString = GetString(dailyTaskSchedulerData.Status) + ' ';
        var stopEventNameString = String.Empty;
        if (dailyTaskSchedulerData.StopEventName != null)
            stopEventNameString = "Stop Event Name: " + dailyTaskSchedulerData.StopEventName + ' ';

        string result = 
            statusString +
            stopEventNameString + 
            "Is Remote Daily Task: " + dailyTaskSchedulerData.IsRemoteDailyTask.ToString() + ' ' +
            "Is Calculate Status Task: " + dailyTaskSchedulerData.IsCalculateStatusTask.ToString() + ' ' +
            "Is Forced: " + dailyTaskSchedulerData.IsForced.ToString();
        return result;
    }

    #region IDisposable implementation
    /// <summary>
    /// Only the root node is disposed; nodes returned by RetrieveOrCreateTaskNode belong to their
    /// callers.
    /// </summary>
    public void Dispose()
    {
        _rootNode.Dispose();
    }
    #endregion
}
