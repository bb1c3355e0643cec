using System;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// A change that also carries the identity and name of the group policy it belongs to.
  /// </summary>
  public class GpChange : Change
  {
    private Guid _policyGuid;

    private string _policyName;

    /// <summary>
    /// Gets or sets the GPO id.
    /// </summary>
    public Guid PolicyGuid
    {
      get { return _policyGuid; }
      set { _policyGuid = value; }
    }

    /// <summary>
    /// Gets or sets the GPO name.
    /// </summary>
    public string PolicyName
    {
      get { return _policyName; }
      set { _policyName = value; }
    }
  }
}
