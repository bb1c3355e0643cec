/*
 * Holds a managed object node, an account and a display name together. After construction only
 * DisplayName and HasDublicateItem can change, and the constructor stores its arguments without
 * any null checks.
 */
namespace Ellavan.Spa.Common.Core.Configurations
{
  using Ellavan.Spa.Common.Core.Configurations.Interfaces;
  using Ellavan.Spa.Common.Core.Configurations.Nodes;

  public class ManagedObjectParameters<TManagedObjectNode>
    where TManagedObjectNode : class, IManagedObjectNode
  {
    #region Fields

    private readonly TManagedObjectNode managedObjectNode;
    private readonly Account account;
    private string _displayName;

    #endregion

    #region Constructors and Destructors

    public ManagedObjectParameters(
      TManagedObjectNode managedObjectNode,
      Account account,
      string displayName)
    {
      this.managedObjectNode = managedObjectNode;
      this.account = account;
      this.DisplayName = displayName;
    }

    #endregion

    #region Public Properties

    public TManagedObjectNode ManagedObjectNode => this.managedObjectNode;

    public Account Account => this.account;

    public string DisplayName
    {
      get => this._displayName;

      set => this._displayName = value;
    }

    /// <summary>
    /// The constructor does not set this, so it starts as false.
    /// </summary>
    public bool HasDublicateItem { get; set; }

    #endregion
  }
}
