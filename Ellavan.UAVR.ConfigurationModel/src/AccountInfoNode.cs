/*
 * Wraps a configuration node as an account record, keeping the user name, password and
 * default-account flag as attributes on that node. The constructor renames the node to AccountInfo
 * and adds any missing attribute, so the properties always have a stored value to read.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel;

public class AccountInfoNode : IACNodeCompatible, System.IDisposable
{
    private readonly IACNode _node;

    public const string AccountInfoRoot = "AccountInfo";


    public AccountInfoNode(IACNode node)
    {
        _node = node;
        // Init runs before any property is used, so a fresh node reads back an empty string or
        // false rather than an absent attribute.
        Init();
    }

    private void Init()
    {
        if (!_node.Name.Equals(AccountInfoRoot))
        {
            _node.Name = AccountInfoRoot;
        }

        if (_node.CheckAttribute("Password") == null)
        {
            _node.SetAttribute("Password", string.Empty);
        }

        if (_node.CheckAttribute("UserName") == null)
        {
            _node.SetAttribute("UserName", string.Empty);
        }

        if (_node.CheckAttribute("DefaultAccount") == null)
        {
            _node.SetAttribute("DefaultAccount", false);
        }
    }

    public string UserName
    {
        get => _node.GetAttributeString("UserName");
        set => _node.SetAttribute("UserName", value);
    }

    public string Password
    {
        get => _node.GetAttributeString("Password");
        set => _node.SetAttribute("Password", value);
    }

    public bool DefaultAccount
    {
        get => _node.GetAttributeBool("DefaultAccount");
        set => _node.SetAttribute("DefaultAccount", value);
    }

    public IACNode GetNode()
    {
        // Hands out a clone rather than the wrapped node, so callers can rename or attach it
        // without touching the node this wrapper owns.
        return _node.CloneNode(true);
    }

    public void Dispose()
    {
        _node?.Dispose();
    }
}
