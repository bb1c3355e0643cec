/*
 * Wraps one filter list: an Enabled flag that defaults to false, and an AppList child wrapped as
 * an ApplicationFiltersNode. Init creates AppList when it is missing, before the constructor wraps
 * it. Assigning AppList disposes the old wrapper, swaps in a renamed copy of the assigned object's
 * node, and wraps that new child again.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel;

public class ApplicationFilterListNode : IACNodeCompatible
{
    private readonly IACNode _node;
    private ApplicationFiltersNode _appListNode;

    public ApplicationFilterListNode(IACNode node)
    {
        _node = node;
        Init();
        _appListNode = new ApplicationFiltersNode(_node.GetChildByName("AppList"));
    }
    private void Init()
    {
        if (_node.CheckIfNoChildWithName("AppList"))
            _node.AddChildNoReturnValue("AppList");
        if (_node.CheckAttribute("Enabled") == null)
            _node.SetAttribute("Enabled",false);
    }
    public bool Enabled
    {
        get => _node.GetAttributeBool("Enabled");
        set => _node.SetAttribute("Enabled",value);
    }
    public ApplicationFiltersNode AppList
    {
        get => _appListNode;
        set
        {
            _appListNode.Dispose();
            UpdateNodeSection("AppList", value);
            _appListNode = new ApplicationFiltersNode(_node.GetChildByName("AppList"));
        }
    }

    /// <summary>
    /// Removes any child with the given name, then adds the assigned object's node under that name,
    /// so exactly one such section remains after the call.
    /// </summary>
    private void UpdateNodeSection(string name, IACNodeCompatible node)
    {
        using (IACNode childNode = _node.CheckChildByName(name))
        {
            if (childNode != null) _node.RemoveChild(childNode);
        }
        using (IACNode newChildNode = node.GetNode())
        {
            newChildNode.Name = name;
            _node.AddChild(newChildNode);
        }
    }
    public IACNode GetNode()
    {
        return _node.CloneNode(true);
    }

    public void Dispose()
    {
        _node?.Dispose();
    }
}
