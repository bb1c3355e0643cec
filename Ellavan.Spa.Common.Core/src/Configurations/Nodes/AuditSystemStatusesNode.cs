/*
 * Reads and deletes the data collection status nodes of managed objects for one audit system under
 * the statuses root of the configuration server. Both methods build their paths as statuses root,
 * then data collection status, then the audit system; deleting also appends the managed object
 * name.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
  using System.Collections.Generic;

  using global::Common.Logging;
  using Ellavan.AuditCore;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

  public class AuditSystemStatusesNode : IAuditSystemStatusesNode
  {
    #region Fields

    private readonly IConfigServer _server;
    private readonly string _auditSystem;

    #endregion

    #region Static Fields

    private static readonly ILog Logger = LogManager.GetCurrentClassLogger();
    #endregion

    public AuditSystemStatusesNode(IConfigServer server, string auditSystem)
    {
      this._server = server;
      this._auditSystem = auditSystem;
    }

    #region Public Methods and Operators

    /// <summary>
    /// If the parent node comes back null, the result is null rather than an empty collection. The
    /// parent is disposed once its children have been collected, and the children are returned to
    /// the caller.
    /// </summary>
    public ICollection<IACNode> TryGetCollectorStatusNodes()
    {
      ICollection<IACNode> result;
      var path = NodeExtensions.BuildPath(StatusesRoot.Name, StatusesRoot.ManagedObjectsDataCollectionStatus.Name, this._auditSystem);
      using (var parentNode = this._server.RetrieveByPathIfExists(path))
      {
        var childNodes = parentNode?.GetChildNodes();
        result = childNodes;
      }

      return result;
    }

    /// <summary>
    /// Issues one DeleteByPath per name, in array order, with a trace line for each. An empty array
    /// does nothing, and a null array throws from the foreach.
    /// </summary>
    public void RemoveCollectorStatusNodes(string[] managedObjectNames)
    {
      foreach (var managedObjectName in managedObjectNames)
      {
        Logger.Trace(e.ek(662715060) + managedObjectName + e.ek(662715014));
        this._server.DeleteByPath(
          NodeExtensions.BuildPath(
            StatusesRoot.Name,
            StatusesRoot.ManagedObjectsDataCollectionStatus.Name,
            this._auditSystem,
            managedObjectName));
      }
    }

    #endregion
  }
}
