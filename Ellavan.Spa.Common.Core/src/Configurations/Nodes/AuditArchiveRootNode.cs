/*
 * Finds the audit archive's active storage node with a single path lookup on the configuration
 * server: archive root, then long-term storage, then active storage. The path is built once, in a
 * static field.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
  using System;

  using Ellavan.AuditCore;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

  public class AuditArchiveRootNode : IAuditArchiveRootNode
  {
    #region Fields

    private readonly IConfigServer _configServer;
    #endregion

    #region Static Fields

    private static readonly string ActiveStorageNodeByPath = NodeExtensions.BuildPath(
      AuditArchiveRoot.Name,
      AuditArchiveRoot.LongTermStorage.Name,
      AuditArchiveRoot.LongTermStorage.ActiveStorage.Name);
    #endregion

    public AuditArchiveRootNode(IConfigServer configServer)
    {
      this._configServer = configServer ?? throw new ArgumentNullException(e.ek(662715087));
    }

    #region Public Methods and Operators

    public IACNode GetActiveStorageNode()
    {
      // The caller gets whatever RetrieveByPathIfExists returns and is responsible for disposing
      // it.
      var result = this._configServer.RetrieveByPathIfExists(ActiveStorageNodeByPath);
      return result;
    }

    /// <summary>
    /// Nothing to release, because the configuration server is not owned by this node.
    /// </summary>
    public void Dispose()
    {
    }
    #endregion
  }
}
