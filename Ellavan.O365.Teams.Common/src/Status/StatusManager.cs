/*
 * Persists a monitoring plan's status record in the configuration store and reads it back. Every
 * operation resolves the plan node under StatusRootPath, creating it if missing, and then takes
 * the child named by the status node name. The state and timestamp are attributes on that node,
 * and per-item states are children of an ItemStatuses node, each holding a State attribute. Writes
 * and clears are committed through IConfigServer.Store.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Status
{
  public class StatusManager : IStatusManager
  {
    public const string DataCollectStatusNodeName = "MSTeams";
    public const string AzureADDataCollectStatusNodeName = "MSTeamsAzureADDataCollect";
    public const string SitStatusNodeName = "MSTeamsSitCollect";
    public const string SitAzureADStatusNodeName = "MSTeamsAzureADSitCollect";
    public const string SitSPOStatusNodeName = "MSTeamsSPOSitCollect";
    public const string SitUploadStatusNodeName = "MSTeamsSitUpload";
    public const string SummariesStatusNodeName = "MSTeamsSummaries";
    public const string StatisticStatusNodeName = "MSTeamsReporter";
    public const string StatusRootPath = "\\Statuses\\ManagedObjectsDataCollectionStatus";

    private readonly string _monitoringPlanId;
    private readonly IConfigServer _configServer;
    private string _statusNodeName;

    public StatusManager(IConfigServer configServer, string monitoringPlanId, string statusNodeName)
    {
      _configServer = configServer;
      _monitoringPlanId = monitoringPlanId;
      _statusNodeName = statusNodeName;
    }

    public string StatusNodeName => _statusNodeName;

    // The node WriteStatus stores and StatusWaiter subscribes to. It stood here in the original
    // server's query form (\{Server:MonitoredObjects}\{MonitoredObject[]:<plan>}\{Node:Jobs}\
    // {Node:PowershellJob}<name>), which names no node of this store, so the waiter heard nothing.
    public string StatusNodePath => StatusRootPath + "\\" + GetMonitoringPlanSuffix() + "\\" + StatusNodeName;

    private string GetMonitoringPlanSuffix()
    {
      return "private-id='" + _monitoringPlanId;
    }

    /// <summary>
    /// The timestamp and state are always overwritten, but the item children are replaced only when
    /// the record carries item statuses. A record built from a state alone therefore leaves
    /// previously stored item statuses in place. The store mode follows the same flag:
    /// RecursiveAndCreate when items were written, Recursive otherwise.
    /// </summary>
    public void WriteStatus(StatusRecord status)
    {
      using var node = GetStatusNode(createIfNotExists: true);

      node.SetAttribute(StatusRecord.StatusDateTimeAttributeName, status.StatusDateTime);
      node.SetAttribute(StatusRecord.StateAttributeName, status.State);

      if (status.HasItemsStatus)
      {
        SetItemsStatus(node, status.ItemsStatus);
      }

      SaveStatus(node, status.HasItemsStatus);
    }

    public StatusRecord ReadStatus()
    {
      using var node = GetStatusNode(createIfNotExists: false);

      return ReadStatus(node);
    }

    /// <summary>
    /// A null node, as returned when no status node exists, yields null. A missing State or
    /// StatusDateTime attribute yields a null string in the record.
    /// </summary>
    public StatusRecord ReadStatus(IACNode statusNode)
    {
      if (statusNode == null)
      {
        return null;
      }

      var state = GetState(statusNode);
      var statusDateTime = GetStatusDateTime(statusNode);
      var statusMap = GetStatusItemsMap(statusNode);

      var record = new StatusRecord(state, statusDateTime, statusMap);

      return record;
    }

    public void ClearStatus()
    {
      // Does nothing when the status node does not exist. Otherwise it removes both attributes and
      // the item statuses child, then stores the node in create mode.
      using var node = GetStatusNode(createIfNotExists: false);
      if (node != null)
      {
        node.RemoveAttributeIfExists(StatusRecord.StatusDateTimeAttributeName);
        node.RemoveAttributeIfExists(StatusRecord.StateAttributeName);
        node.RemoveChildIfExists(StatusRecord.ItemStatusesNodeName);
        SaveStatus(node, true);
      }
    }

    private static void SetItemsStatus(IACNode node, IReadOnlyDictionary<string, string> itemsStatus)
    {
      using var itemsNode = node.GetChildNode(StatusRecord.ItemStatusesNodeName, IACNodeRead.CreateIfNotExists);
      // Existing item nodes are removed first, so an item absent from the new map does not keep
      // its old state.
      itemsNode.RemoveAllChildren();

      foreach (var pair in itemsStatus)
      {
        using var itemNode = itemsNode.GetChildNode(pair.Key, IACNodeRead.CreateIfNotExists);
        itemNode.SetAttribute(StatusRecord.StateAttributeName, pair.Value);
      }
    }

    private static string GetState(IACNode node)
    {
      var stateAttr = node.CheckAttribute(StatusRecord.StateAttributeName);
      return stateAttr?.GetString();
    }

    private static string GetStatusDateTime(IACNode node)
    {
      var dateTimeAttr = node.CheckAttribute(StatusRecord.StatusDateTimeAttributeName);
      return dateTimeAttr?.GetString();
    }

    private static Dictionary<string, string> GetStatusItemsMap(IACNode node)
    {
      // Reading creates the ItemStatuses child if it is missing, so a node without item statuses
      // gives an empty map. An item without a State attribute maps to null.
      using var itemsNode = node.GetChildNode(StatusRecord.ItemStatusesNodeName, IACNodeRead.CreateIfNotExists);

      return itemsNode
        ?.ChildrenDict.Select(pair => new
        {
          Id = pair.Key,
          Status = pair.Value.CheckAttribute(StatusRecord.StateAttributeName)?.GetString()
        })
        .ToDictionary(statusAndId => statusAndId.Id, statusAndId => statusAndId.Status)
        ?? new Dictionary<string, string>();
    }

    private void SaveStatus(IACNode node, bool createIfNotexists)
    {
      _configServer.Store(node, createIfNotexists ? EnumStoreMode.RecursiveAndCreate : EnumStoreMode.Recursive);
      Logger.Info("Status Node: " + node.ToStringPresentation(true));
    }

    private IACNode GetStatusNode(bool createIfNotExists)
    {
      using var monitoringPlanNode = GetMonitoringPlanNode();

      // With createIfNotExists false the result can be null; callers pass it to using, and
      // ReadStatus handles it.
      var node = monitoringPlanNode.GetChildNode(_statusNodeName,
        createIfNotExists ? IACNodeRead.CreateIfNotExists : IACNodeRead.NullIfNotExists);
      return node;
    }

    private IACNode GetMonitoringPlanNode()
    {
      using var root = _configServer.RetrieveByPath(StatusRootPath);
      // The plan node is created whenever it is missing, even on reads. The root node is disposed
      // on return, while callers dispose the returned child.
      return root.GetChildNodeByPath(GetMonitoringPlanSuffix(), IACNodeRead.CreateIfNotExists);
    }
  }
}
