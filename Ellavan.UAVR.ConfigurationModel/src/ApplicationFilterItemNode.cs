/*
 * Wraps one application filter entry, exposing its Application and WindowName attributes, which
 * are set to empty strings when missing at construction.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel;

public class ApplicationFilterItemNode : IACNodeCompatible
{
    private readonly IACNode _node;

    public ApplicationFilterItemNode(IACNode node)
    {
        _node = node;
        Init();
    }

    private void Init()
    {
        if(_node.CheckAttribute("Application")==null)
            _node.SetAttribute("Application", string.Empty);
        if (_node.CheckAttribute("WindowName") == null)
            _node.SetAttribute("WindowName", string.Empty);
    }
    public string Application
    {
        get => _node.GetAttributeString("Application");
        set => _node.SetAttribute("Application",value);

    }
    public string WindowName
    {
        get => _node.GetAttributeString("WindowName");
        set => _node.SetAttribute("WindowName", value);
    }

    public IACNode GetNode()
    {
        // Returns a clone, so the caller can rename or attach it without changing the node this
        // wrapper holds.
        return _node.CloneNode(true);
    }

    public void Dispose()
    {
        _node?.Dispose();
    }
}
