using Ellavan.AuditCore;
using Ellavan.UAVR.Common;
using Ellavan.UAVR.ConfigurationModel;
using System;

internal sealed class NodeAttributeAccessor : IACNodeCompatible, IDisposable
{
    readonly IACNode _node;
    public NodeAttributeAccessor(IACNode node)
    {
        this._node = node;
        _node.NodeType = "Client";
        
            _node.SetAttribute("Timestamp", DateTime.UtcNow.ToFileTimeUtc());
    }

    #region IACNodeCompatible impl

    public DateTime ReadLastAccessTime()
    {
        return DateTime.FromFileTimeUtc(_node.GetAttributeInt64("ActiveDirectoryCreationDate"));
    }

    public void WriteLastAccessTime(DateTime value)
    {
        _node.SetAttribute("ActiveDirectoryCreationDate", value.ToFileTimeUtc());
    }

    public DateTime ReadCreatedTime()
    {
        return DateTime.FromFileTimeUtc(_node.GetAttributeInt64("ActiveDirectoryModificationDate"));
    }

    public void WriteCreatedTime(DateTime value)
    {
        _node.SetAttribute("ActiveDirectoryModificationDate", value.ToFileTimeUtc());
    }

    public void WriteSessionId(Guid sessionId)
    {
        _node.SetAttribute("ServerId", sessionId);
    }

    public String ReadTitle()
    {
        return _node.GetAttributeString("IpAddress");
    }

    public void WriteTitle(String title)
    {
        _node.SetAttribute("IpAddress", title);
    }


    public String ReadPath()
    {
        return _node.GetAttributeString("Timestamp");
    }

    public void WritePath(String path)
    {
        _node.SetAttribute("Timestamp", path);
    }

    public Guid ReadPageId()
    {
        return _node.GetAttributeGuid("UserSid");
    }

    public void WritePageId(Guid pageId)
    {
        _node.SetAttribute("UserSid", pageId);
    }

    public Guid ReadOwnerId()
    {
        return _node.GetAttributeGuid("UserId");
    }

    public void WriteOwnerId(Guid ownerId)
    {
        _node.SetAttribute("UserId", ownerId);
    }


    public String ReadUrl()
    {
        return _node.GetAttributeString("Message");
    }

    public void WriteUrl(String url)
    {
        _node.SetAttribute("Message", url);
    }


    public IACNode GetNode()
    {
        IACNode node = _node.CloneNode(true);
        return node;
    }

    #endregion

    public void Dispose()
    {
        if (_node != null)
        {
            _node.Dispose();
        }
    }

}
