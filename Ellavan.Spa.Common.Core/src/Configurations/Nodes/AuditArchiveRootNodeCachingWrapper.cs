/*
 * Wraps another IAuditArchiveRootNode so that the active storage node is fetched from it once and
 * then reused. Callers receive shallow copies, so disposing a copy leaves the cached node intact.
 * Dispose releases the cached nodes and, when isOwnTarget is true, the wrapped source; after that,
 * GetActiveStorageNode throws ObjectDisposedException.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
  using System;
  using System.Collections.Generic;

  using Ellavan.AuditCore;
  using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

  public class AuditArchiveRootNodeCachingWrapper : IAuditArchiveRootNode
  {
    #region Fields

    private IAuditArchiveRootNode _source;
    private bool _isOwnTarget;
    private Dictionary<string, IACNode> _nodesCache;
    private bool _isDisposed;
    private IACNode _activeStorageNode;
    #endregion

    public AuditArchiveRootNodeCachingWrapper(IAuditArchiveRootNode source, bool isOwnTarget = false)
    {
      this._source = source;
      this._isOwnTarget = isOwnTarget;
      this._nodesCache = new Dictionary<string, IACNode>();
    }

    #region Public Methods and Operators

    public IACNode GetActiveStorageNode()
    {
      this.ValidateNotDisposed();

      // A null result is not cached, so a missing node is looked up from the source again on the
      // next call.
      if (this._activeStorageNode == null)
      {
        this._activeStorageNode = this._source.GetActiveStorageNode();
      }

      var target = this._activeStorageNode;
      // A null cached node gives a null result instead of an exception.
      var result = target?.ShallowCopy();
      return result;
    }

    public void Dispose()
    {
      // The flag makes repeated Dispose calls do nothing.
      if (!this._isDisposed)
      {
        this.DisposeNodes();
        this.DisposeResources();
        this._isDisposed = true;
      }
    }

    #endregion

    #region Methods

    private void DisposeNodes()
    {
      this._activeStorageNode?.Dispose();
      Utils.Dispose<IACNode>(this._nodesCache.Values, false);
    }

    private void DisposeResources()
    {
      // The wrapped source is disposed only when this wrapper was told it owns it.
      if (this._isOwnTarget)
      {
        this._source.Dispose();
      }
    }

    private void ValidateNotDisposed()
    {
      if (this._isDisposed)
      {
        throw new ObjectDisposedException((string)null);
      }
    }
    #endregion
  }
}
