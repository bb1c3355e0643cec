/*
 * Finds the active storage node by walking the children of an archive root node that is already
 * held, instead of asking the server. It returns null if the long-term storage child is missing,
 * and Dispose releases the source node only when ownsNode was true.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
  using Ellavan.AuditCore;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

  public class AuditArchiveRootNode2 : IAuditArchiveRootNode
  {
    #region Fields

    private readonly IACNode _source;
    private readonly bool _ownsNode;
    #endregion

    public AuditArchiveRootNode2(
      IACNode source,
      bool ownsNode)
    {
      // No null check here, so a null source makes both methods throw when used.
      this._source = source;
      this._ownsNode = ownsNode;
    }

    #region Public Methods and Operators

    public IACNode GetActiveStorageNode()
    {
      var result = this._source.CheckChildByName(AuditArchiveRoot.LongTermStorage.Name);
      if (result == null)
      {
        return null;
      }

      var checkChildByName = result.CheckChildByName(AuditArchiveRoot.LongTermStorage.ActiveStorage.Name);
      return checkChildByName;
    }

    public void Dispose()
    {
      if (this._ownsNode)
      {
        this._source.Dispose();
      }
    }
    #endregion
  }
}
