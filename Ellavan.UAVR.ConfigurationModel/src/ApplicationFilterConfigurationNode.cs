/*
 * Holds the include and exclude application filter lists under one node named
 * ApplicationFilterConfiguration. The constructor first makes sure both child nodes exist, then
 * wraps each one in an ApplicationFilterListNode kept in a field. Assigning Include or Exclude
 * disposes the old wrapper, replaces the child with a renamed copy of the assigned object's node,
 * and wraps the new child again.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel;

public class ApplicationFilterConfigurationNode : IACNodeCompatible
{
    private readonly IACNode _node;

    public const string UavrConfigurationRoot = "ApplicationFilterConfiguration";
    private ApplicationFilterListNode _includeFilterListNode;
    private ApplicationFilterListNode _excludeFilterListNode;

    public ApplicationFilterConfigurationNode(IACNode node)
    {
        _node = node;
        // Init has to come first so the Include and Exclude children exist when GetChildByName
        // looks them up.
        Init();
        _includeFilterListNode = new ApplicationFilterListNode(_node.GetChildByName("Include"));
        _excludeFilterListNode = new ApplicationFilterListNode(_node.GetChildByName("Exclude"));
    }

    private void Init()
    {
        if (!_node.Name.Equals(UavrConfigurationRoot))
        {
            _node.Name = UavrConfigurationRoot;
        }
        if (_node.CheckIfNoChildWithName("Include"))
        {
            _node.AddChildNoReturnValue("Include");
        }
        if (_node.CheckIfNoChildWithName("Exclude"))
        {
            _node.AddChildNoReturnValue("Exclude");
        }

    }
    public ApplicationFilterListNode Include
    {
        get
        {
            return _includeFilterListNode;
        }
        set
        {
            _includeFilterListNode.Dispose();
            UpdateNodeSection("Include", value);
            // The field wraps the stored child rather than keeping the assigned value, so it
            // points at the node that now sits in the tree.
            _includeFilterListNode = new ApplicationFilterListNode(_node.GetChildByName("Include"));
        }
    }
    public ApplicationFilterListNode Exclude
    {
        get
        {
            return _excludeFilterListNode;
        }
        set
        {
            _excludeFilterListNode.Dispose();
            UpdateNodeSection("Exclude", value);
            _excludeFilterListNode = new ApplicationFilterListNode(_node.GetChildByName("Exclude"));
        }
    }

    private void UpdateNodeSection(string name, IACNodeCompatible nodeCompatible)
    {
        // Any existing child with this name is removed first, so repeated assignments never leave
        // two sections with the same name.
        using (IACNode childNode = _node.CheckChildByName(name))
        {
            if (childNode != null) _node.RemoveChild(childNode);
        }
        using(IACNode newChildNode=nodeCompatible.GetNode())
        {
            // The copy is renamed so that a node built under any name ends up under the expected
            // section name.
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
