/*
 * Wraps a single ViewScope. The default constructor creates a fresh one, and the copy constructor
 * builds a new ViewScope from the source's, so two instances never share that object.
 */
using System;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{
  public class AuditConfiguration
  {
    private ViewScope viewScope;

    public AuditConfiguration()
    {
      ViewScope = new ViewScope();
    }

    public AuditConfiguration(AuditConfiguration other)
    {
      if (other == null)
      {
        throw new ArgumentNullException(ResourceStringDecoder.GetString(-1207239173));
      }

      ViewScope = new ViewScope(other.ViewScope);
    }

    public ViewScope ViewScope
    {
      get
      {
        return viewScope;
      }

      set
      {
        viewScope = value;
      }
    }
  }
}
