using System;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// Describes one object inside a group policy; string properties never return null.
  /// </summary>
  public class GpContainer
  {
    private string _attributeName;

    private string _objectType;

    private string _objectName;

    private Guid _objectId;

    /// <summary>
    /// Gets or sets the type of the object.
    /// </summary>
    /// <value>The type of the object.</value>
    public string ObjectType
    {
      get
      {
        // A null field from default construction is replaced lazily, so callers always get an
        // empty string instead of null.
        if (_objectType == null)
          _objectType = string.Empty;
        return _objectType;
      }

      set
      {
        // Assigning null stores an empty string, keeping the non-null rule.
        _objectType = value ?? string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets the name of the attribute.
    /// </summary>
    /// <value>The name of the attribute.</value>
    public string AttributeName
    {
      get
      {
        if (_attributeName == null)
          _attributeName = string.Empty;
        return _attributeName;
      }
      set
      {
        _attributeName = value ?? string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets the object's GUID.
    /// </summary>
    public Guid ObjectId
    {
      get { return _objectId; }
      set { _objectId = value; }
    }

    /// <summary>
    /// Gets or sets the name of the object.
    /// </summary>
    public string ObjectName {
      get
      {
        if (_objectName == null)
          _objectName = string.Empty;
        return _objectName;
      }
      set
      {
        _objectName = value ?? string.Empty;
      }
    }

    public override string ToString()
    {
      return string.Format("ObjectName = {0}, GUI = {1}, Type = {2}, AttribureName = {3}" , ObjectName, ObjectId, ObjectType, AttributeName);
    }
  }
}
